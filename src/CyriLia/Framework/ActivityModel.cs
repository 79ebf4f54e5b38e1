/*
 * Stores one activity as a SQLite row in the ActivityModelv3 table, with indexed keys for context,
 * credential level, server, publisher and content lookups. The row links one-to-one to an
 * ActivityInteractionModel through InteractionFk. Interaction returns the loaded child or fetches
 * it through the base repository model, and SetInteraction sets both the object and the key. Extra
 * data is kept as a JSON string, and MapProperties reads it back as a dictionary. Token extends
 * the base token with ServerId.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyriLia.Framework
{
    [SQLite.Table("ActivityModelv3")]
    [InstanceIoC(SpecificType = typeof(IActivityModel))]
    public class ActivityModel : Repository.Model, IActivityModel
    {
	    [PrimaryKey, AutoIncrement, MergeIgnore]
	    public int Id { get; set;}
	
	    [ForeignKey(typeof(ContextModel)), Indexed]
	    public int ContextFk { get; set;}

	    [Indexed]
	    public int CredentialLevelFk { get; set;}
	
	    [Indexed]
        public int OfferServerId { get; set;}
	
	    [Indexed]
        public int ServerId { get; set;}
	
	    public bool Assessment { get; set;}
	
        public bool Available { get; set; }
        public DateTime CreatedAt { get; set;}
        public string Description { get; set;}
        public int Duration { get; set; }
        public string LexTypeDescription { get; set;}
        public string JsonProperties { get; set;}
        public string Title {get; set;}

        [Indexed]
        public ActivityType Type { get; set;}
        public float Weight { get; set; }

        [Indexed]
        public int PublisherId { get; set; }

        [Indexed]
        public int ContentId { get; set; }

        [ForeignKey(typeof(ActivityInteractionModel)), MergeIgnore]
        public int InteractionFk { get; set;}

        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public ActivityInteractionModel InternalInteraction { get; set; }

        public async Task<IActivityInteractionModel> Interaction()
        {
            // Uses the child if it is already loaded, and otherwise fetches it with the property
            // name as the relationship key. The fetched model is not stored back, so every call
            // made while InternalInteraction is null fetches it again.
            IActivityInteractionModel model = InternalInteraction;
            if (InternalInteraction == null)
            {
                model = await GetChildrenReference<ActivityInteractionModel>(key: "InternalInteraction");
            }
            return model;
        }

        public Task SetInteraction(IActivityInteractionModel model)
        {
            // The as cast leaves InternalInteraction null when model is some other
            // IActivityInteractionModel type, yet InteractionFk still takes its Id. A null model
            // makes the next line throw.
            InternalInteraction = model as ActivityInteractionModel;
            InteractionFk = model.Id;

            return Task.FromResult(0);
        }

        public Dictionary<string, object> MapProperties {
	        get {
                Dictionary<string, object> dictionary = null;
	        	try{
	        		// JsonProperties is parsed again on every read. Invalid or null JSON is
	        		// swallowed and yields null. For {"a":1} the dictionary holds key a with a
	        		// boxed long 1.
	        		dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonProperties);
	        	}catch(Exception){
	        	}		

		        return dictionary;
	        }	
	    }

        public override string Token()
        {
            // With a base token T and ServerId 42, this gives T-42.
            return $"{base.Token()}-{ServerId}";
        }
    }
}
