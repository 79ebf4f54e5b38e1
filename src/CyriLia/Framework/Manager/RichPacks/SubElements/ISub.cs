using System.Collections.Generic;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.Events;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// Subview node; Childs holds the nested subviews and Taps its touch areas.
    /// </summary>
    public interface ISub
    {
        /// <summary>
        /// Identifica o subview.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Opção que indica se o subview deve redimensionar os seus filhos ou não.
        /// </summary>
        bool ResizeSubviews { get; set; }

        /// <summary>
        /// Opção que indica se o conteúdo do view deve ser exibido apenas dentro do tamanho do pai ou se irá
        /// exibir tudo independente de ser maior que o do pai.
        /// </summary>
        bool ClipView { get; set; }

        /// <summary>
        /// Coordenadas do subview dentro da tela.
        /// </summary>
        ICoreRect Rect { get; set; }

        /// <summary>
        /// Cor de fundo do subview.
        /// </summary>
        string Color { get; set; }

        /// <summary>
        /// Indica se a página possui qualquer uso de restrição.
        /// Caso afirmativo irá redirecionar para uma área de pagamento.
        /// </summary>
        bool HasRestriction { get; set; }

        /// <summary>
        /// Lista de taps contida no view.
        /// </summary>
        List<ITap> Taps { get; set; }

        /// <summary>
        /// Lista de filhos que o view possui.
        /// </summary>
        List<ISub> Childs { get; set; }
    }
}
