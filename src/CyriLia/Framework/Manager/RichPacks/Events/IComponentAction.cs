using System;

namespace CyriLia.Framework.Manager.RichPacks.Events
{
    /// <summary>
    /// Action bound to a gesture, applied to the elements matched by Selector.
    /// </summary>
    public interface IComponentAction
    {
        /// <summary>
        /// Tipo de action associada ao RichElement.
        /// </summary>
        ComponentActionType Type { get; set; }

        /// <summary>
        /// Seletor dos elementos afetados pela action.
        /// </summary>
        String Selector { get; set; }

        /// <summary>
        /// Tempo de intervalo para a execução das actions randomicamente.
        /// </summary>
        float Delay { get; set; }

        /// <summary>
        /// Parar a ação no último item.
        /// </summary>
        bool StopAtEnd { get; set; }
    }
}
