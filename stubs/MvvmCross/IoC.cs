// Replacement for MvvmCross (not served here): the IoC container the app resolves its services from.
// Singletons, lazy singletons, dynamic types with constructor injection, and callbacks on registration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// In this stub the container is created up front and cannot be replaced, unlike MvvmCross,
        /// where IoCProvider stays null until the setup initialises its IoC provider.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; private set; } = new MvxIoCContainer();

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
    }
}

namespace MvvmCross.IoC
{
    /// <summary>
    /// The interface in this stub has fewer members than MvvmCross's IMvxIoCProvider: it has no
    /// TryResolve and no CreateChildContainer.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType(Type tInterface, Type tType);
        void CallbackWhenRegistered<T>(Action action);
        void CallbackWhenRegistered<T>(Action<T> action);
        object IoCConstruct(Type type);
        T IoCConstruct<T>() where T : class;
    }

    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, List<Action>> waiters = new Dictionary<Type, List<Action>>();
        private readonly object sync = new object();

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (sync)
                return resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (sync)
                resolvers.TryGetValue(type, out resolver);
            if (resolver == null)
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolver();
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => RegisterSingleton(typeof(TInterface), theObject);

        public void RegisterSingleton(Type tInterface, object theObject) => Register(tInterface, () => theObject);

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            var creator = new Lazy<object>(theConstructor);
            Register(tInterface, () => creator.Value);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var creator = new MvxLazySingletonCreator(typeof(TType));
            Register(typeof(TInterface), () => creator.Instance);
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterType(typeof(TInterface), typeof(TType));

        public void RegisterType(Type tInterface, Type tType) => Register(tInterface, () => IoCConstruct(tType));

        private void Register(Type type, Func<object> resolver)
        {
            List<Action> callbacks;
            lock (sync)
            {
                resolvers[type] = resolver;
                waiters.TryGetValue(type, out callbacks);
                waiters.Remove(type);
            }
            callbacks?.ForEach(c => c());
        }

        public void CallbackWhenRegistered<T>(Action action)
        {
            lock (sync)
            {
                if (!resolvers.ContainsKey(typeof(T)))
                {
                    if (!waiters.TryGetValue(typeof(T), out var list))
                        waiters[typeof(T)] = list = new List<Action>();
                    list.Add(action);
                    return;
                }
            }
            action();
        }

        public void CallbackWhenRegistered<T>(Action<T> action)
            => CallbackWhenRegistered<T>(() => action((T)Resolve(typeof(T))));

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Builds the type with the constructor whose parameters can all be resolved, the longest first.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var arguments = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                    return constructor.Invoke(arguments);
                }
            }
            throw new MvxIoCResolveException("Failed to construct type " + type.FullName);
        }
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }

    public class MvxLazySingletonCreator
    {
        private readonly Type type;
        private readonly object sync = new object();
        private object instance;

        public MvxLazySingletonCreator(Type type) { this.type = type; }

        public object Instance
        {
            get
            {
                lock (sync)
                    return instance ?? (instance = Mvx.IoCProvider.IoCConstruct(type));
            }
        }
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> ExceptionSafeGetTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public static IEnumerable<Type> WithAttribute<TAttribute>(this IEnumerable<Type> types) where TAttribute : Attribute
            => types.WithAttribute(typeof(TAttribute));

        public static IEnumerable<Type> WithAttribute(this IEnumerable<Type> types, Type attributeType)
            => types.Where(t => t.GetCustomAttributes(attributeType, true).Any());

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsTypes(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(new List<Type> { t }, t));

        public static void RegisterAsDynamic(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
                foreach (var serviceType in pair.ServiceTypes)
                    Mvx.IoCProvider.RegisterType(serviceType, pair.ImplementationType);
        }

        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
            {
                var creator = new MvxLazySingletonCreator(pair.ImplementationType);
                foreach (var serviceType in pair.ServiceTypes)
                    Mvx.IoCProvider.RegisterSingleton(serviceType, () => creator.Instance);
            }
        }
    }
}
