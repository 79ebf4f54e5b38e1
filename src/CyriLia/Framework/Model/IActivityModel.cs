/*
 * Describes an activity record with server and foreign-key ids, flags, timing, type and
 * properties. Its interaction is read and set asynchronously.
 */
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public interface IActivityModel : IModel
    {
        int ServerId { get; set; }
        int ContextFk { get; set; }

        int PublisherId { get; set; }
        int ContentId { get; set; }
        int CredentialLevelFk { get; set; }
        int OfferServerId { get; set; }

        bool Assessment { get; set; }

        bool Available { get; set; }

        DateTime CreatedAt { get; set; }

        string Description { get; set; }

        int Duration { get; set; }

        ActivityType Type { get; set; }

        String LexTypeDescription { get; set; }

        /// <summary>
        /// The properties exist both as a settable raw string and as a read-only dictionary.
        /// </summary>
        String JsonProperties { get; set; }

        Dictionary<string, object> MapProperties { get; }

        string Title { get; set; }

        Task<IActivityInteractionModel> Interaction();
        Task SetInteraction(IActivityInteractionModel model);

        /// <summary>
        /// Weight is a float here, whereas IActivityLayerModel uses int.
        /// </summary>
        float Weight { get; set; }
    }
}
