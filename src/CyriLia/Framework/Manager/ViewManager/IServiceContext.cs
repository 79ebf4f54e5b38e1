using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Manager.ViewManager
{
    /// <summary>
    /// Keeps the learning-player plugins registered in a player's context.
    /// </summary>
    public interface IServiceContext
    {
        void AddContext(ILearningPlayerPlugin context);
    }
}
