/*
 * Turns a JSON array of wrapper records into list models on a thread-pool task, casting each
 * wrapper's list model to UserPersonalizedListModel and attaching the editions carried beside it
 * as InternalEditions. Exceptions are not thrown to the caller; they are reported as an error
 * system message and the lists converted before the failure are returned, so callers may get a
 * partial or empty list.
 */
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.UserPersonalizedList
{
    public static class UserPersonalizedListParser
    {
        public static Task<List<UserPersonalizedListModel>> ParseList(string json)
        {
            return Task.Run(() =>
            {
                var editionService = Mvx.IoCProvider.Resolve<IEditionService>();

                var convertedResult = new List<UserPersonalizedListModel>();

                // Everything below sits in one try, so one malformed entry stops the loop and
                // drops that entry and every entry after it.
                try
                {
                    var userPersonalizedLists = JsonConvert.DeserializeObject<List<WrapperLibraryUserPersonalizedList>>(json);

                    // If the JSON is the literal null, DeserializeObject yields null and this
                    // foreach throws, which the catch turns into an empty result.
                    foreach (var userPersonalizedList in userPersonalizedLists)
                    {
                        var libraryUserPersonalizedList = (UserPersonalizedListModel)userPersonalizedList.UserPersonalizedListModel;

                        var editions = new List<EditionModel>();
                        foreach (var itemEdition in userPersonalizedList.Editions)
                        {
                            editions.Add(itemEdition.Edition);
                        }

                        // The editions are kept in the order they appear in the wrapper.
                        libraryUserPersonalizedList.InternalEditions = editions;

                        convertedResult.Add(libraryUserPersonalizedList);
                    }
                }
                catch (Exception ex)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                }

                return convertedResult;
            });
        }
    }
}
