/*
 * Holds the id, frame and wrapped activity used to start an activity.
 */
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Learning.Wrapper;

namespace CyriLia.Framework.Manager.ViewManager.Model
{
    public class WrapperStartActivity
    {
        public int Id { get; set; }
        public CoreRect Frame { get; set; }
        public WrapperActivity Activity { get; set; }

        public WrapperStartActivity()
        {
            // Creating Activity here means a new instance never has a null Activity.
            Activity = new WrapperActivity();
        }
    }
}
