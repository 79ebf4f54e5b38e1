/*
 * Keeps the requested index page model in a service registered through an IoC attribute.
 */
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Session
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(SessionService))]
    public class SessionService
    {
        public IPageModel PageIndexRequested { get; set; }
    }
}
