/*
 * Stores a context type row in the table ContextTypeModelv1, keeping the server's id in ServerId
 * apart from the local auto-incremented Id.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    [Table("ContextTypeModelv1")]
    public class ContextTypeModel : Repository.Model, IContextTypeModel
    {
        [PrimaryKey]
        [AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        public int ServerId { get; set; }

        public string Description { get; set; }

        public bool Visible { get; set; }

        [MergeIgnore]
        public int CredentialLevelFk { get; set; }
    }
}
