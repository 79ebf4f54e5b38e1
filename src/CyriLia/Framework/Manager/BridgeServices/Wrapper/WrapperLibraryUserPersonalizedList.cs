/*
 * Builds the JSON for a user's personalized list: id, name and user id are forwarded to an
 * internal list model, and the list's editions are each wrapped through the container-resolved
 * IWrapperEdition.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.UserPersonalizedList;
using CyriLia.Framework.Model;
using MvvmCross;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibraryUserPersonalizedList
    {
        /// <summary>
        /// Created in the constructor with IgnoreAutoChildrenLoad set, and the id, name and user_id
        /// properties forward into it.
        /// </summary>
        public IUserPersonalizedListModel UserPersonalizedListModel { get; set; }
        public WrapperLibraryUserPersonalizedList() {
            UserPersonalizedListModel = new UserPersonalizedListModel() { IgnoreAutoChildrenLoad = true };
        }

        /// <summary>
        /// The "id" key reads and writes the model's ServerId.
        /// </summary>
        [JsonProperty("id")]
        public int Id {
            get
            {
                return UserPersonalizedListModel.ServerId;
            }
            set
            {
                UserPersonalizedListModel.ServerId = value;
            }
        }

        [JsonProperty("name")]
        public string Name {
            get
            {
                return UserPersonalizedListModel.Name;
            }
            set
            {
                UserPersonalizedListModel.Name = value;
            }
        }

        [JsonProperty("user_id")]
        public int UserId {
            get
            {
                return UserPersonalizedListModel.UserId;
            }
            set
            {
                UserPersonalizedListModel.UserId = value;
            }
        }

        [JsonProperty("publications")]
        public List<WrapperEdition> Editions { get; set; }

        /// <summary>
        /// The source list's Id is written through the Id property, so it lands in ServerId and is
        /// emitted as "id". UserId is not copied from the source, and Editions is rebuilt on each
        /// call. A new wrapper is resolved for each edition and populated in list order. The cast
        /// throws InvalidCastException if the resolved implementation is not WrapperEdition.
        /// </summary>
        public async Task Populate(IUserPersonalizedListModel userList) {
            this.Editions = new List<WrapperEdition>();
            Id = userList.Id;
            Name = userList.Name;
            var editionsFromList = await Mvx.IoCProvider.Resolve<IUserPersonalizedListService>().GetEditions(userList).ConfigureAwait(false);
            foreach (var edition in editionsFromList) {
                var wEdition = Mvx.IoCProvider.Resolve<IWrapperEdition>();
                await wEdition.Populate(edition);
                Editions.Add((WrapperEdition)wEdition);
            }
        }
    }
}
