/*
 * SQLite row for a label belonging to an edition. Id is not auto-incremented, so the caller
 * supplies it. EditionFk is left out of JSON, and it and Id are marked MergeIgnore.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
	public class LabelModel : Repository.Model, ILabelModel
	{
		#region Properties
		[PrimaryKey, MergeIgnore]
		public int Id { get; set; }

		public string Name { get; set; }
		public int PageQuota { get; set; }
		public bool Printable { get; set; }
		public int ProviderId { get; set; }
		public int PublisherId { get; set; }
		public string Slug { get; set; }

		[ForeignKey(typeof(EditionModel)), MergeIgnore, JsonIgnore]
		public int EditionFk { get; set; }

		#endregion
	}
}
