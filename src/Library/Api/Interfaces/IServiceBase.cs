/*
 * Disposable service whose optional Intercept may answer a request before method dispatch.
 */
using System;
using System.Threading.Tasks;

namespace Library.Api.Interfaces
{
    public interface IServiceBase: IDisposable
    {
        Func<ServiceApiAttribute,Task<Object>> Intercept { get; set; }
    }
}
