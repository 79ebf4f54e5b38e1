/*
 * Delegate type of IConfigRemoteService.MessageHandler, carrying one message string.
 */
namespace CyriLia.Framework.Config
{
    public delegate void ConfigRemoteMessage(string message);
}
