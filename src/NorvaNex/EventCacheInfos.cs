/*
 * Caches the user's current credential level and the host URL of the Annotation service in one
 * object, which is reachable through the static Instance. The constructor stores the injected
 * services and attaches handlers for authentication and system-message events. It then starts an
 * asynchronous load of the level and the host without waiting for it. Later, the level is replaced
 * on authentication success and cleared on logout, and the host is looked up again on logout and
 * on every BaseUrlChanged message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using NorvaNex.Models;

namespace NorvaNex
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(EventCacheInfos))]
    public class EventCacheInfos
    {
        /// <summary>
        /// Points at the most recently constructed object, because the constructor assigns it
        /// first.
        /// </summary>
        public static EventCacheInfos Instance { get; private set; }
        IAuthService AuthService { get; }
        IRDPSystemMessage SystemMessage { get; }
        IUrlService UrlService { get; }
        IConfigManager ConfigManager { get; }

        public ICredentialLevelModel ActiveLevel { get; private set; }
         
        /// <summary>
        /// Stays empty until the first lookup finishes, and is reset to empty whenever no
        /// Annotation service is found.
        /// </summary>
        public string ApplicationHost { get; private set; } = "";

        public EventCacheInfos(IRDPSystemMessage systemMessage,
                               IAuthService authService,
                               IUrlService urlService,
                               IConfigManager configManager)
        {
            Instance = this;
            SystemMessage = systemMessage;
            UrlService = urlService;
            AuthService = authService;
            ConfigManager = configManager;
            // InitSetup is async void, so the constructor returns before ActiveLevel and
            // ApplicationHost are filled in.
            SetupDelegates();
            InitSetup();
        }

        void SetupDelegates()
        {
            SystemMessage.NewMessage += SystemMessage_NewMessage;
            SystemMessage.Subscribe();

            AuthService.AuthenticationSuccess += AuthService_AuthenticationSuccess;
            AuthService.AuthenticationLogout += AuthService_AuthenticationLogout; 
        }

        async void InitSetup()
        {
            // The level lookup finishes before the host lookup begins.
            await PopulateActiveLevel();
            await PopulateApplicationHost();
        }

        void AuthService_AuthenticationSuccess(ICredentialLevelModel currentLevel)
        {
            ActiveLevel = currentLevel;
        }

        async void AuthService_AuthenticationLogout()
        {
            ActiveLevel = null;
            await PopulateApplicationHost();
        }

        async void SystemMessage_NewMessage(object obj)
        {
            var message = obj as IRDPSystemMessage;
            // The handler ignores objects that are not IRDPSystemMessage and messages of any other
            // type.
            if (message == null || message.Type != SystemMessageType.BaseUrlChanged)
                return;
            await PopulateApplicationHost();
        }

        async Task PopulateApplicationHost()
        {
            var service = await UrlService.ServiceInfo(ServiceType.Annotation);
            // A missing service clears the host, so readers get "" rather than the previous host.
            if(service == null)
            {
                ApplicationHost = "";
                return;
            }
            var host = await service.Url();
            ApplicationHost = host;
        }

        async Task PopulateActiveLevel()
        {
            ActiveLevel = await AuthService.ActiveLevel();
        }
    }
}
