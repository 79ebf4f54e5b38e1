/*
 * Maps an institution model to JSON with snake_case names, forwarding id, b2c, name, subdomain and
 * system id to the model. The active and can_print fields are fixed: they always serialize as true
 * and false. Because they have no setter, values for them in incoming JSON are not stored.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using MvvmCross;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibraryInstitution
    {
        [JsonIgnore]
        public IInstitutionModel Model { get; set; }

        public WrapperLibraryInstitution()
        {
            // Resolves the model from the MvvmCross container, so IInstitutionModel must be
            // registered before this constructor runs, including during deserialization.
            Model = Mvx.IoCProvider.Resolve<IInstitutionModel>();
        }

        public WrapperLibraryInstitution(IInstitutionModel model)
        {
            Model = model;
        }

        [JsonProperty("id")]
        public int Id
        {
            get => Model.Id;
            set => Model.Id = value;
        }

        [JsonProperty("active")]
        public bool Active => true;

        [JsonProperty("b2c")]
        public bool B2c
        {
            get => Model.B2C;
            set => Model.B2C = value;
        }

        [JsonProperty("can_print")]
        public bool CanPrint => false;

        [JsonProperty("name")]
        public string Name
        {
            get => Model.Name;
            set => Model.Name = value;
        }

        [JsonProperty("subdomain")]
        public string Subdomain
        {
            get => Model.Subdomain;
            set => Model.Subdomain = value;
        }

        [JsonProperty("system_id")]
        public int SystemId
        {
            get => Model.SystemId;
            set => Model.SystemId = value;
        }
    }
}
