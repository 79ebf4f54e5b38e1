/*
 * Builds a content activity from JSON and completes it. Create deserializes the JSON. IsValid then
 * checks the ids and, when ContentUrl is missing, builds it from Domain or, failing that, from the
 * URL of the CyriLiaService service. An invalid object makes Create return null, and exceptions
 * are sent as an error system message instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Learning.ActivitiesType
{
    public class ActivityIxvelioContent
    {
        public static async Task<ActivityIxvelioContent> Create(string json)
        {
            ActivityIxvelioContent result=null;
            try
            {
                result = JsonConvert.DeserializeObject<ActivityIxvelioContent>(json);
                if(!await result.IsValid())
                    result = null;
            }
            catch(Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
            return result;
        }





        int structureId;

        [JsonProperty(PropertyName = "providerUrl")]
        public string ContentUrl { get; set; }
        public int EditionId { get; set; }
        [JsonProperty(PropertyName = "libraryId")]
        public int StructureId
        {
            get
            {
                return structureId;
            }
            set
            {
                // A JSON libraryId fills EditionId too, so both ids hold the same value unless
                // EditionId is set again afterwards.
                structureId = value;
                EditionId = value;
            }
        }

        [JsonProperty("publisherId")]
        public int PublisherId { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Domain { get; set; }

        public async Task<bool> IsValid()
        {
            if (EditionId == 0 || StructureId == 0)
                return false;

            if (string.IsNullOrEmpty(ContentUrl))
            {
                if (string.IsNullOrEmpty(Domain))
                {
                    // IsValid has side effects: when neither ContentUrl nor Domain is set, it
                    // writes the fetched service URL into Domain, and it returns false if no
                    // service or no URL comes back.
                    var serv = await Mvx.IoCProvider.Resolve<IUrlService>().ServiceInfo(ServiceType.CyriLiaService);
                    if (serv == null)
                        return false;
                    Domain = await serv.Url();
                    if (string.IsNullOrEmpty(Domain))
                        return false;
                }
                // The editionId parameter takes StructureId, not EditionId; with Domain D and
                // StructureId 42 the result is
                // D/richReader/getEditionXml?editionId=42&device=IPAD.
                ContentUrl = string.Format("{0}/richReader/getEditionXml?editionId={1}&device=IPAD", Domain, StructureId);
            }
            return true;
        }
    }
}
