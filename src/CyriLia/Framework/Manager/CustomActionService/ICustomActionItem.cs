/*
 * ContextAction lists None and two menu placements. ICustomActionItem pairs a title with a Task
 * Action and a read-only Sender.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.CustomActionService
{
    public enum ContextAction
    {
        None,
        ActionMenu,
        ActionTopMenu,
    }

    public interface ICustomActionItem
    {
        object Sender { get; }

        Task Action { get; set; }

        string Title { get; set; }
    }
}
