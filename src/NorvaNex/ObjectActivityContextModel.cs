/*
 * An event model that, when prepared, records the current activity and the chain of contexts
 * leading to it, ready for JSON output. Prepare runs the base preparation first. If an activity is
 * set, it asks the learning service for that activity's earlier contexts and links them into a
 * chain through Node. The chain is cached in static fields shared by every instance and rebuilt
 * only when the activity's ServerId changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Model;
using NorvaNex;
using NorvaNex.Models;

namespace NorvaNex
{
    public class ObjectActivityContextModel : ObjectEventModel
    {
        #region Statics properties
        /// <summary>
        /// These statics hold the last prepared activity and the head of its context chain, across
        /// all instances.
        /// </summary>
        static IActivityModel LastActivity;
        static ContextModel CacheContext;
        #endregion

        #region Public properties

        [JsonProperty("context")]
        public ContextModel Context { get; set; }

        [JsonProperty("activity")]
        public ActivityModel InternalActivity { get; set; }

        [JsonIgnore]
        public IActivityModel Activity { get; set; }

        #endregion

        #region Public Functions

        public bool InLearningContext()
        {
            return Activity != null;
        }

        public override async Task Prepare()
        {
            await base.Prepare();
            // Without an activity, only the base preparation runs, and Context and
            // InternalActivity keep their current values.
            if (Activity == null)
                return;

            var learningService = EventHubInteractions.InstanceService.Resolve <ILearningContentService>();

            var act = new ActivityModel
            {
                Id = Activity.ServerId,
                Title = Activity.Title,
            };
            // For example, two events for activity 7 in a row build the chain once and reuse it on
            // the second call; the first call ever always builds it, because LastActivity is null.
            if (LastActivity?.ServerId != Activity?.ServerId)
            {
                LastActivity = Activity;
                CacheContext = null;
                var contexts = await learningService.ContextBefore(Activity);
                // A null result counts as empty, which leaves Context null.
                if (contexts == null)
                    contexts = new List<IContextModel>();
                ContextModel lastContext = null;
                foreach (var item in contexts)
                {
                    var cm = new ContextModel
                    {
                        Id = item.ServerId,
                        Title = item.Title
                    };

                    // For contexts A, B, C the result is A.Node = B and B.Node = C, with A as the
                    // head.
                    if (CacheContext == null)
                        CacheContext = cm;
                    else
                        lastContext.Node = cm;

                    lastContext = cm;
                }
            }

            LastActivity = Activity;
            InternalActivity = act;
            // The same ContextModel objects are shared by every event prepared for the same
            // activity.
            Context = CacheContext;
        }

        #endregion
    }

    public class ContextModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("node")]
        public ContextModel Node { get; set; }

        /// <summary>
        /// An Id of -1 and an empty Title are the defaults until they are assigned.
        /// </summary>
        public ContextModel()
        {
            Id = -1;
            Title = "";
        }
    }

    public class ActivityModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        public ActivityModel()
        {
            Id = -1;
            Title = "";
        }
    }
}
