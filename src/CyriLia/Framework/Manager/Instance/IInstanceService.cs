/*
 * Generic resolver contract that fetches or tests for a class type, or registers a callback, with
 * or without the instance, for when that type is registered.
 */
using System;
namespace CyriLia.Framework.Manager.Instance
{
    public interface IInstanceService
    {
        T Resolve<T>() where T : class;
        bool CanResolve<T>() where T : class;
        void CallbackWhenRegistered<T>(Action callback) where T : class;
        void CallbackWhenRegistered<T>(Action<T> callback) where T : class;
    }
}
