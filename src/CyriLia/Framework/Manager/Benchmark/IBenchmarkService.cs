/*
 * Declares a single asynchronous operation, ProcessCapacity, which yields an integer.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Benchmark
{
    public interface IBenchmarkService
    {
        Task<int> ProcessCapacity();
    }
}
