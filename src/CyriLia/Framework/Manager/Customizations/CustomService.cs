/*
 * Scans a set of assemblies for exported types that carry one of two module attributes and
 * registers each one with the MvvmCross IoC container. Singleton-attributed types are then
 * resolved and kept in SingletoneModules. LoadAllModules must run before PrepareModules, which
 * awaits each kept module's Initialize. Until then the list is empty and PrepareModules does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Customizations
{
    [LazySingletonIoC]
    public class CustomService : ICustomService, IDisposable
    {
        /// <summary>
        /// Filled only by LoadAllModules, in assembly order and then exported-type order.
        /// PrepareModules walks it in that same order.
        /// </summary>
        private List<IIxvelioSingletonModule> SingletoneModules { get; set; }

        public void Dispose()
        {
        }

        public CustomService()
        {
            this.SingletoneModules = new List<IIxvelioSingletonModule>();
        }

        /// <summary>
        /// Works in two passes. Every assembly is registered first and only then are singleton
        /// types resolved, so a module built during resolution can see registrations from any
        /// assembly.
        /// </summary>
        public void LoadAllModules()
        {
            var ixvelioAssemblies = AssembliesUtility.IXVELIOAssemblies;

            List<Type> singletoneModuleTypes = new List<Type>();

            foreach (var assembly in ixvelioAssemblies)
            {
                List<Type> singletonModulesFound = null;
                // If LoadModules fails for an assembly, its name is written to the console and the
                // exception is rethrown. No further assemblies are scanned and nothing is
                // resolved.
                try
                {
                    singletonModulesFound = LoadModules(assembly);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("assembly: " + assembly.FullName);
                    throw e;
                }

                singletoneModuleTypes.AddRange(singletonModulesFound);
            }

            foreach (var singletoneModuleType in singletoneModuleTypes)
            {
                // Types the container cannot resolve are skipped. Resolving runs the lazy creator,
                // so this is where each singleton instance is actually constructed, and an
                // instance that is not an IIxvelioSingletonModule is dropped by the cast.
                if (Mvx.IoCProvider.CanResolve(singletoneModuleType))
                {
                    IIxvelioSingletonModule instance = Mvx.IoCProvider.Resolve(singletoneModuleType) as IIxvelioSingletonModule;

                    if (instance != null)
                    {
                        this.SingletoneModules.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the attributed types as a side effect. The returned list holds one
        /// registration key per singleton-attributed type; plain module types are registered but
        /// not returned.
        /// </summary>
        public List<Type> LoadModules(Assembly assembly)
        {
            var exportedTypes = assembly.ExportedTypes;
            List<Type> singletonModulesFound = new List<Type>();

            if (exportedTypes == null || exportedTypes.Count() == 0)
            {
                return singletonModulesFound;
            }

            foreach (var exportedType in exportedTypes)
            {
                IxvelioModuleAttributeIoCAttribute moduleAttribute = exportedType.GetCustomAttribute<IxvelioModuleAttributeIoCAttribute>();
                IxvelioModuleAttributeSingletonIoCAttribute singletoneModuleAttribute = exportedType.GetCustomAttribute<IxvelioModuleAttributeSingletonIoCAttribute>();

                if (moduleAttribute == null && singletoneModuleAttribute == null)
                {
                    continue;
                }

                // When a type carries both attributes, this branch wins and it is registered as a
                // plain type rather than a singleton.
                if (moduleAttribute != null)
                {
                    Type specificType = moduleAttribute.SpecificType;
                    if (specificType == null)
                    {
                        // GetInterfaces also returns inherited interfaces. A class implementing
                        // IFoo, where IFoo extends IBar, is registered under both IFoo and IBar.
                        foreach (var interfaceType in exportedType.GetInterfaces())
                        {
                            Mvx.IoCProvider.RegisterType(interfaceType, exportedType);
                        }
                    }
                    else
                    {
                        Mvx.IoCProvider.RegisterType(specificType, exportedType);
                    }
                }
                else
                {
                    Type specificType = singletoneModuleAttribute.SpecificType;
                    // A single creator is shared by all of this type's registrations. Every
                    // interface key therefore resolves to the same lazily built instance.
                    var creator = new MvxLazySingletonCreator(exportedType);
                    Func<object> returnInstance = () => creator.Instance;
                    Type type = null;

                    if (specificType == null)
                    {
                        foreach (var interfaceType in exportedType.GetInterfaces())
                        {
                            Mvx.IoCProvider.RegisterSingleton(interfaceType, returnInstance);
                            // The first interface returned becomes the key for the later resolve.
                            // Because all keys share the creator, any of them would give the same
                            // instance.
                            if (type == null)
                            {
                                type = interfaceType;
                            }
                        }
                    }
                    else
                    {
                        Mvx.IoCProvider.RegisterSingleton(specificType, returnInstance);
                        type = specificType;
                    }

                    singletonModulesFound.Add(type);
                }
            }

            return singletonModulesFound;
        }

        public async Task PrepareModules()
        {
            foreach (var module in this.SingletoneModules)
            {
                await module.Initialize();
            }
        }
    }
}
