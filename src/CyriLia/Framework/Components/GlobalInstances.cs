using System;
using System.Collections.Generic;

namespace CyriLia.Framework.Components
{
    /// <summary>
    /// One registry for the app of the instances in use, one per type: the reader on screen, its
    /// toolbars. Set holds the instance; SetWeak holds it only while something else does, so a
    /// disposed reader is not kept alive by the registry.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(IGlobalInstances))]
    public class GlobalInstances : IGlobalInstances
    {
        private readonly object objLock = new object();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>
        /// The instance set under T, or default when there is none (or a weak one was collected).
        /// </summary>
        public T Get<T>()
        {
            lock (objLock)
            {
                if (!instances.TryGetValue(typeof(T), out object value))
                    return default(T);

                if (value is WeakReference weak)
                {
                    object target = weak.Target;
                    if (target == null)
                    {
                        instances.Remove(typeof(T));
                        return default(T);
                    }

                    return (T)target;
                }

                return (T)value;
            }
        }

        public void Set<T>(T value)
        {
            lock (objLock)
            {
                if (value == null)
                    instances.Remove(typeof(T));
                else
                    instances[typeof(T)] = value;
            }
        }

        public void SetWeak<T>(T value)
        {
            lock (objLock)
            {
                if (value == null)
                    instances.Remove(typeof(T));
                else
                    instances[typeof(T)] = new WeakReference(value);
            }
        }

        public void Remove<T>()
        {
            lock (objLock)
                instances.Remove(typeof(T));
        }
    }
}
