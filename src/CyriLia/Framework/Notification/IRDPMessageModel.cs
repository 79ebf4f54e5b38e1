/*
 * Message reporting a persisted IModelBase together with whether it was inserted, updated or
 * removed; Inserted is 0 and so the default.
 */
namespace CyriLia.Framework.Notification
{
    using CyriLia.Framework.Repository;

    public interface IRDPMessageModel : IIxvelioMessage, System.IDisposable
    {
        MessageModelType Type { get; set; }
        IModelBase Model { get; set; }
    }

    public enum MessageModelType
    {
        Inserted,
        Updated,
        Removed
    }
}
