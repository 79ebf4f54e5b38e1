/*
 * Declares one asynchronous Prepare method producing a value of type T.
 */
using System.Threading.Tasks;

namespace NorvaNex.Models
{
    public interface IPreparerEvent<T>
    {
        Task<T> Prepare();
    }
}
