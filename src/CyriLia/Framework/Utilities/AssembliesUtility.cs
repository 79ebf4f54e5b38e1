/*
 * Finds the loaded assemblies whose full name contains "IXVELIO", creates one instance of each
 * concrete class among them whose direct base type is a constructed IxvelioModuleBootstrap<T>,
 * then reads the loaded assemblies again and caches that list. The list is built on the first read
 * of IXVELIOAssemblies and the same list is returned afterwards. Resource searches that list for
 * an embedded resource and returns it as a rewound in-memory copy. Load tries to load an assembly
 * by name unless one already in a given list matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace CyriLia.Framework.Utilities
{
    public class AssembliesUtility
    {
        /// <summary>
        /// Null until the first read of IXVELIOAssemblies; from then on that same list is returned.
        /// </summary>
        private static List<Assembly> listAssemblies;

        public static List<Assembly> IXVELIOAssemblies
        {
            get
            {
                return listAssemblies ?? (listAssemblies = LoadAssembliesIxvelio());
            }
        }

        static List<Assembly> LoadAssembliesIxvelio()
        {
            List<Type> list = new List<Type>();
            // Distinct drops repeated references, and IsIxvelioAssembly excludes dynamic
            // assemblies, which have no manifest to scan.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Distinct().Where(assembly => IsIxvelioAssembly(assembly)))
            {
                // Only the direct base type is checked, so a class that derives from a subclass of
                // IxvelioModuleBootstrap<> does not match.
                IEnumerable<Type> moduleInitsInAssembly = assembly.ExceptionSafeGetTypes().Where((Type type) => type.BaseType?.IsGenericType ?? false)
                                                                                          .Where(type => type.IsClass)
                                                                                          .Where(type => !type.IsAbstract)
                                                                                          .Where(delegate (Type type)
                                                                                            {
                                                                                                Type genericTypeDefinition = type.BaseType?.GetGenericTypeDefinition();
                                                                                                return genericTypeDefinition == typeof(IxvelioModuleBootstrap<>);
                                                                                            });
                list.AddRange(moduleInitsInAssembly);
            }
            foreach (Type item in list)
            {
                try
                {
                    // The instance is discarded, so any effect must come from its constructor. A
                    // type without a public parameterless constructor, or one whose constructor
                    // throws, is skipped silently and the rest still run.
                    Activator.CreateInstance(item);
                }
                catch (Exception)
                {
                }
            }
            // The assemblies are read again after the constructors ran, so any that were loaded
            // during that step are included.
            List<Assembly> currentAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => IsIxvelioAssembly(assembly)).ToList();
            var thisAssembly = Assembly.GetExecutingAssembly();
            // The executing assembly is added even when its name lacks the marker, so the returned
            // list is never empty.
            if (!currentAssemblies.Contains(thisAssembly))
            {
                currentAssemblies.Add(thisAssembly);
            }
            return currentAssemblies;
        }

        static bool IsIxvelioAssembly(Assembly assembly)
        {
            // string.Contains is case-sensitive, so a name holding "Ixvelio" in another case does
            // not match.
            return !assembly.IsDynamic && assembly.FullName.Contains("IXVELIO");
        }

        static void Load(string name, List<Assembly> list)
        {
            // This is a substring match, so a name already contained in any listed assembly's full
            // name counts as loaded.
            Assembly assembly = list.Find((Assembly item) => item.FullName.Contains(name));
            if (assembly != null)
            {
                return;
            }
            AssemblyName assemblyRef = new AssemblyName(name);
            try
            {
                // The returned assembly is not kept; it only becomes visible through the
                // AppDomain, and a load failure is ignored.
                Assembly.Load(assemblyRef);
            }
            catch (Exception)
            {
            }
        }

        public static Stream Resource(string resouceName)
        {
            Stream stream = null;
            try
            {
                foreach (Assembly assembly in IXVELIOAssemblies)
                {
                    // The first resource name containing resouceName wins, and assemblies are
                    // searched in list order; for example "logo.png" would match
                    // "App.Images.logo.png".
                    string name = assembly.GetManifestResourceNames().ToList().Find((string s) => s.Contains(resouceName));
                    if (!string.IsNullOrEmpty(name))
                    {
                        stream = assembly.GetManifestResourceStream(name);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during the search yields null rather than an exception.
                stream = null;
            }
            // A stream that is not already a MemoryStream is copied and the original is disposed,
            // so the caller receives a MemoryStream it owns.
            if (stream != null && !(stream is MemoryStream))
            {
                MemoryStream memory = new MemoryStream();
                stream.CopyTo(memory);
                stream.Dispose();
                stream = memory;
            }
            if (stream != null && stream.CanSeek)
            {
                // The stream is rewound so the caller reads from the first byte.
                stream.Seek(0L, SeekOrigin.Begin);
            }
            return stream;
        }
    }
}
