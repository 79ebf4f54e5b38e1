/*
 * Holds one static on/off flag for the laser pointer and sends a user-interaction notification
 * each time the flag actually changes.
 */
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Components.LaserPointer
{
    public static class LaserPointerService
    {
        private static bool status = false;

        public static bool Status()
        {
            return status;
        }

        public static bool ChangeStatus()
        {
            return ChangeStatus(!status);
        }

        public static bool ChangeStatus(bool newStatus)
        {
            // Asking for the current value returns false and sends nothing. Otherwise the result
            // is the new state, so turning the pointer off also returns false.
            if(status == newStatus) return false;
            status = newStatus;
            IxvelioMessageUserInteraction.Create(newStatus ? IxvelioMessageUserInteractionType.LaserPointerOn : IxvelioMessageUserInteractionType.LaserPointerOff).Send();
            return status;
        }
    }
}
