/*
 * Stores an asset row that belongs to an edition, and defines asset equality by content rather
 * than by row identity.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace CyriLia.Framework.Model
{
    public class AssetModel : Repository.Model, IAssetModel
    {
        [PrimaryKey]
        [AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Required { get; set; }

        public AssetType Type { get; set; }

        public string Uri { get; set; }

        [ForeignKey(typeof(EditionModel))]
        [MergeIgnore]
        public int EditionFK { get; set; }

        [ManyToOne]
        [MergeIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// Loads the parent edition through GetChildrenReference on first use and returns the
        /// cached object afterwards.
        /// </summary>
        public async System.Threading.Tasks.Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition));
            }
            return InternalEdition;
        }

        /// <summary>
        /// Two assets are equal when Name, Type and Uri match. Id and EditionFK are not compared,
        /// so the same asset stored under two editions counts as equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == this)
                return true;

            var m = o as AssetModel;
            if (m != null)
                return m.Name == this.Name
                    && m.Type == this.Type
                    && m.Uri == this.Uri;

            return false;
        }
    }
}
