/*
 * Integer Id plus a read-only IsStoraged flag; PreActionHandler receives the IModel being acted
 * on.
 */
namespace CyriLia.Framework.Repository
{
    public interface IModelBase
    {
        int Id { get; set; }

        bool IsStoraged { get; }
    }

    public delegate void PreActionHandler(IModel model);
}
