/*
 * A stored institution row that is read from JSON.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Model
{
    public class InstitutionModel : Repository.Model, IInstitutionModel
    {
		/// <summary>
		/// This is not auto-increment: the id taken from the JSON "id" field is used as the primary
		/// key.
		/// </summary>
		[PrimaryKey, MergeIgnore]
		[JsonProperty("id")]
		public int Id { get; set; }

        public string Name { get; set; }

        public string Locale { get; set; }

        public string LogoUrl { get; set; }

        public string Subdomain { get; set; }

        public bool B2C { get; set; }

        public int SystemId { get; set; }

        public int Order { get; set; }
    }
}
