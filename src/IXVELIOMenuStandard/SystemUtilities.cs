/*
 * Static menu helpers that read the application name from config, open an external site, post a
 * CloseReader message, and forward menu visibility changes to one registered callback. They also
 * load this assembly's embedded resources as seekable in-memory streams. Services come from
 * MenuService.InstanceService, so a MenuService must be built first.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using IXVELIOMenuStandard.Service;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Threading.Tasks;

namespace IXVELIOMenuStandard
{
    public class SystemUtilities
    {
        public static IConfigManager configManager;
        /// <summary>
        /// The manager is resolved on first access and cached. Because the backing field is public,
        /// a value assigned to it beforehand is used without resolving.
        /// </summary>
        public static IConfigManager ConfigManager { get => configManager ?? (configManager = MenuService.InstanceService.Resolve<IConfigManager>()); }

        public static Task<string> ApplicationName()
        {
            return ConfigManager.GetValue<string>(ConfigType.ApplicationName);
        }

        public static void ShowVellaRenSite()
        {
            var deviceInfo = MenuService.InstanceService.Resolve<IDeviceInfo>();
            deviceInfo.OpenExternalUrl("http://www.publisher-site.example");
        }

        public static void SendMessageCloseReader()
        {
            var msgManager = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();
            msgManager.Type = IXVELIOMessageType.CloseReader;
            msgManager.Send();
        }

        /// <summary>
        /// Holds a single handler: assigning replaces the previous one, and ChangeMenuVisibleStatus
        /// does nothing while it is null.
        /// </summary>
        public static Action<bool> HandleMenuVisibleStatus { get; set; }

        public static void ChangeMenuVisibleStatus(bool status)
        {
            HandleMenuVisibleStatus?.Invoke(status);
        }

        /// <summary>
        /// Resouces the specified resoucename.
        /// </summary>
        /// <returns>The resouce.</returns>
        /// <param name="resouceName">Resouce name.</param>
        public static Stream Resource(string resouceName)
        {
            Stream returnValue = null;
            try
            {
                //get loaded assemblies distinct {names}
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var theAssembly = assemblies.Distinct();

                //get this assemblies
                theAssembly = theAssembly.Where((ass) =>
                {
                    // The filter keeps only this assembly, so at most one assembly is searched.
                    return ass == typeof(SystemUtilities).Assembly;
                });

                foreach (var ass in theAssembly)
                {
                    //contains resource
                    var found = ass.GetManifestResourceNames().ToList().Find((s) =>
                    {
                        // The first manifest name, in list order, that contains the text wins. An
                        // empty name matches the first resource, and a null name throws and is
                        // caught below, giving null.
                        return s.Contains(resouceName);
                    });

                    //found
                    if (!String.IsNullOrEmpty(found))
                    {
                        returnValue = ass.GetManifestResourceStream(found);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during the search returns null instead of throwing.
                returnValue = null;
            }


            //You cant common stream.Seek beacuse many part of code may open at same time
            //So I transforma a messagestream in memory to accept seek butt only in consumer process.
            if (returnValue != null && !(returnValue is MemoryStream))
            {
                MemoryStream ms = new MemoryStream();
                returnValue.CopyTo(ms);
                // The manifest stream is disposed once copied, so the caller owns and must dispose
                // the returned MemoryStream.
                returnValue.Dispose();
                returnValue = ms;
            }

            if (returnValue != null && returnValue.CanSeek)
            {
                // CopyTo leaves the position at the end; rewinding lets the caller read from the
                // first byte.
                returnValue.Seek(0, SeekOrigin.Begin);
            }

            return returnValue;
        }
    }
}
