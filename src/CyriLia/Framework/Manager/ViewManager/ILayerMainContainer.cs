using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager
{
    /// <summary>
    /// Representa o container principal para a exibição de conteúdo na interface do usuário.
    /// </summary>
    public interface ILayerMainContainer : ICoreViewController, System.IDisposable, ISupportOrientation
    {
        /// <summary>
        /// Area in which the container lays out its content.
        /// </summary>
        ICoreRect ContainerRect { get; }
        IWebPlayerViewModel Model { get; set; }
        /// <summary>
        /// Content currently shown in the container.
        /// </summary>
        ILayerContent MainContent { get; }
        void Close();

        Task Setup();
    }
}
