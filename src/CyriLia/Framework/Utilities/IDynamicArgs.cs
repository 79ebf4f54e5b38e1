/*
 * A string-keyed object indexer on a type that also supports dynamic member binding.
 */
namespace CyriLia.Framework.Utilities
{
    public interface IDynamicArgs : System.Dynamic.IDynamicMetaObjectProvider
    {
        object this[string key]
        {
            get;
            set;
        }
    }
}
