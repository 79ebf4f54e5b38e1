/*
 * Gives the web page access to a key/value store through the storage service, which is resolved
 * from the IoC container when the plugin is built. The two write commands take the key from
 * argument 0 and the value from argument 1. They send the pair as a one-entry dictionary and
 * differ only in the boolean flag passed to InsertValue. GetValue looks up argument 0 and answers
 * with the stored text.
 */
using System.Collections.Generic;
using MvvmCross;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IStoragePluginCommon))]
    public class StoragePluginCommon : BaseCordovaPlugin, IStoragePluginCommon
    {
        IStorageServices storageService;

        public ICDVView Component { get; set; }

        public StoragePluginCommon()
        {
            // The storage service is resolved here, so it must be registered before this plugin is
            // constructed.
            CreateInstance();
        }

        public void Initialize()
        {
           
        }

        private void CreateInstance()
        {
            storageService = Mvx.IoCProvider.Resolve<IStorageServices>();
        }

        public async void InsertValue(ICDVCommand command)
        {
            var data = new Dictionary<string, string>();
            if(command.Arguments.Count > 1)
            {
                // With fewer than two arguments, an empty dictionary is still passed to the
                // service.
                data.Add(command.Arguments[0].ToString(), command.Arguments[1].ToString());
            }
           await storageService.InsertValue(data, false);
        }

        public async void UpdateOrInsertValue(ICDVCommand command)
        {
            var data = new Dictionary<string, string>();
            if (command.Arguments.Count > 1)
            {
                data.Add(command.Arguments[0].ToString(), command.Arguments[1].ToString());
            }

           // Same call as InsertValue, with the flag set to true instead of false.
           await storageService.InsertValue(data,true);
        }

        /// <summary>
        /// Always answers OK, so a missing key, a missing argument and a stored empty
        /// string all reach the page as "".
        /// </summary>
        public async void GetValue(ICDVCommand command)
        {
            string value = null;
            if (command.Arguments.Count > 0)
            {
                value = await storageService.GetValue(command.Arguments[0].ToString());
            }
           
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, value != null ? value : "");
        }

    }
}
