/*
 * Hooks PDF marking into encryption. The constructor stores its services and subscribes
 * PreCryptoContent to the crypto service's PreCrypto event. Each time the event fires, the handler
 * returns a new SocialMarkCustomStream while the static Enabled flag is true, and null otherwise.
 */
using MvvmCross;
using MvvmCross.IoC;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Threading;
using Org.BouncyCastle.Utilities;

namespace CyriLia.Framework.Security.SocialMarks
{
    [IxvelioModuleAttributeSingletonIoCAttribute(SpecificType = typeof(PdfSocialMark))]
    public class PdfSocialMark
    {
        private readonly ICryptoService cryptoService;
        private readonly IConfigManager configManager;
        private readonly IDeviceInfo deviceInfo;
        private readonly IAuthService authService;

        SynchronizationContext Context { get; set; }

        /// <summary>
        /// Static, so one switch governs every instance; it is checked each time the event fires,
        /// not when the handler is subscribed.
        /// </summary>
        public static bool Enabled { get; set; }

        public PdfSocialMark(
            ICryptoService cryptoService,
            IConfigManager configManager,
            IDeviceInfo deviceInfo,
            IAuthService authService)
        {

            this.cryptoService = cryptoService;
            this.configManager = configManager;
            this.deviceInfo = deviceInfo;
            this.authService = authService;

            // Captures the synchronization context of the constructing thread, which is null when
            // none is set.
            Context = SynchronizationContext.Current;
            Setup();
        }

        void Setup() {
            this.cryptoService.PreCrypto += PreCryptoContent;
        }

        internal ICustomStreamResult PreCryptoContent()
        {
            if (Enabled)
            {
                return new SocialMarkCustomStream();
            }
            return null;
        }
    }
}
