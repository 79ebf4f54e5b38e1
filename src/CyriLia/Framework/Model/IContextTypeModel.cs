/*
 * Describes a context type by server id, description and a visibility flag.
 */
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface IContextTypeModel : IModel
    {
        int ServerId { get; set; }
        string Description { get; set; }
        bool Visible { get; set; }
    }
}
