/*
 * Turns a JSON array of publisher wrappers into a list of publisher models. Any exception,
 * including the one thrown when the JSON is the literal null and the loop meets a null list, is
 * sent as an exception system message, and an empty list is returned instead.
 */
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Publisher
{
    public static class PublisherParser
    {
        public static List<IPublisherModel> ParseLibrary(string response)
        {
            try
            {
                var wrappers = JsonConvert.DeserializeObject<List<WrapperLibraryPublisher>>(response);
                List<IPublisherModel> ret = new List<IPublisherModel>();
                foreach (var item in wrappers)
                {
                    ret.Add(item.PublisherModel);
                }
                return ret;
            }
            catch (Exception e)
            {
                // The raw response is attached to the exception so whoever handles the message can
                // see the JSON that failed.
                e.Data["json"] = response;
                var msg = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                msg.Type = SystemMessageType.Exception;
                msg.Data = e;
                msg.Send();
                return new List<IPublisherModel>();
            }
        }
    }
}   
