namespace CyriLia.Framework.Services
{
    /// <summary>
    /// Key of the module that shows a status-bar notification, with progress and action buttons,
    /// for each edition download; registered as a module singleton, so it listens from start-up.
    /// </summary>
    public interface INotificationDownloadServices
    {
    }
}
