/*
 * A remote config service with async Prepare, IsReady and Erase, a synchronous ScheduleUpdate, and
 * a message event.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.Config
{
    public interface IConfigRemoteService
    {
        event ConfigRemoteMessage MessageHandler;

        Task<bool> IsReady();

        void ScheduleUpdate();

        Task Prepare();

        Task Erase();
    }

    
}
