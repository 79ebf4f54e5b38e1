/*
 * Converts reading-history JSON into model objects on the thread pool. Exceptions are not thrown
 * to the caller; they are reported as a ParsingDataException system message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Edition
{
    public static class HistoryReadingParser
    {
        /// <summary>
        /// Gives null when deserialization throws. Otherwise it gives whatever
        /// EditionHistoryReading the wrapper holds, which may itself be null.
        /// </summary>
        public static Task<EditionHistoryReading> Parse(string json)
        {
            return Task.Run<EditionHistoryReading>(() =>
            {
                EditionHistoryReading editionHistoryReading = null;
                
                try
                {
                    var wrapperReadingHistory = JsonConvert.DeserializeObject<WrapperLibraryHistory>(json);
                    editionHistoryReading = wrapperReadingHistory.EditionHistoryReading;
                }
                catch (Exception e)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.ParsingDataException, e).Send();
                }

                return editionHistoryReading;
            });
        }

        public static Task<List<IEditionHistoryReading>> ParseList(string json)
        {
            // The async lambda makes Task.Run return the inner list task. Each entry's Resolve is
            // awaited one at a time.
            return Task.Run<List<IEditionHistoryReading>>(async () =>
            {
                List<IEditionHistoryReading> historyList = new List<IEditionHistoryReading>();

                // A failure ends the loop but keeps the entries already resolved. For example,
                // with three entries where the second Resolve throws, the list holds one item.
                // JSON "null" deserializes to null, so the foreach throws and an empty list is
                // returned.
                try
                {
                    var wrapperReadingHistoryList = JsonConvert.DeserializeObject<List<WrapperLibraryHistory>>(json);

                    foreach (var wrapperReadingHistory in wrapperReadingHistoryList)
                    {
                        var readingHistory = await wrapperReadingHistory.Resolve();
                        historyList.Add(readingHistory);
                    }
                }
                catch (Exception e)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.ParsingDataException, e).Send();
                }

                return historyList;
            });
        }
    }
}
