/*
 * Holds an activity's domain, content URL, structure id and integer publisher id.
 */
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface IActivityInfoModel : IModel
    {
        string Domain { get; set; }
        string ContentUrl { get; set; }
        int StructureId { get; set; }
        int PublisherId { get; set; }
    }
}
