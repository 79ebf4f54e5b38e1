/*
 * Forwards resolving, registration checks and registration callbacks to the MvvmCross container in
 * Mvx.IoCProvider and keeps no state of its own.
 */
using System;
using MvvmCross;
using CyriLia.Framework.Manager.Instance;

namespace CyriLia.Framework.Manager.Instances
{
    [LazySingletonIoC]
    public class InstanceService: IInstanceService
    {
        public T Resolve<T>() where T : class
        {
            return Mvx.IoCProvider.Resolve<T>();
        }

        public bool CanResolve<T>() where T : class
        {
            return Mvx.IoCProvider.CanResolve<T>();
        }

        public void CallbackWhenRegistered<T>(Action callback) where T : class
        {
            Mvx.IoCProvider.CallbackWhenRegistered<T>(callback);
        }

        public void CallbackWhenRegistered<T>(Action<T> callback) where T : class
        {
            // The typed overload waits for the registration callback, then resolves the instance
            // inside it and passes that instance to the caller's action, so resolution happens
            // only after the type is registered.
            Mvx.IoCProvider.CallbackWhenRegistered<T>(() =>
            {
                T instance = Mvx.IoCProvider.Resolve<T>();
                callback.Invoke(instance);
            });
        }

        public void RegisterSingleton(Type interfaceRef, Type implementationRef)
        {
        }
    }
}
