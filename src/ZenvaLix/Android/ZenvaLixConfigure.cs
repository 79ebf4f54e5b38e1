/*
 * Registers as the singleton IRadaeeConfigure and starts the Radaee library with the current
 * activity. It tries level 1 first, falls back to level 2, and records whether the fallback
 * worked.
 */
using Android.App;
using Com.Radaee.Pdf;
using System;

namespace ZenvaLix.Android {
    using CyriLia.Framework.Notification;
    using CyriLia.Framework.Config;
    using ZenvaLix.Portable;
    using CyriLia.Framework;
    using global::Android.Content;

    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IRadaeeConfigure))]
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class ZenvaLixConfigure : RadaeeConfigureCommon {
        public ZenvaLixConfigure(IRDPSystemMessage systemMessage, IConfigManager configManager) : base(systemMessage, configManager) {
        }

        public static bool SoLoaded { get; set; }
        public static bool EnterpriseLicense { get; private set; }

        public override void Initialize(string companyLicense, string companyName, string companyEmail) {
            // This is reset so a repeat call that succeeds at level 1 does not keep an earlier
            // true.
            EnterpriseLicense = false;
            var r = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            var ret = Global.Init(r, 1, companyName, companyEmail, companyLicense);
            if (!ret) {
                // This only runs when level 1 fails. EnterpriseLicense is true only if this
                // attempt succeeds.
                ret = Global.Init(r, 2, companyName, companyEmail, companyLicense);
                EnterpriseLicense = ret;
            }

            // PRO is logged both when level 1 succeeds and when both attempts fail. Only the
            // printed ret value tells those cases apart.
            string msg = EnterpriseLicense ? "PREMIUM" : "PRO";
            Console.WriteLine(String.Format("Radaee {0} Inicializado: {1} - {2}", msg, ret, companyName));
        }
    }
}
