using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager
{
    /// <summary>
    /// Representa o container principal para a exibição de conteúdo na interface do usuário.
    /// </summary>
    public interface ILeaningPlayer : ICoreViewController, System.IDisposable, ISupportOrientation
    {
        /// <summary>
        /// Player state, including the offer being shown.
        /// </summary>
        ILearningPlayerViewModel Model { get; set; }
        void Close();

        /// <summary>
        /// Builds the player's views; runs before the player is shown.
        /// </summary>
        Task Setup();
    }
}
