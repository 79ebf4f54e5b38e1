/*
 * Finds the loaded assemblies whose full name contains IXVELIO and constructs every bootstrap
 * class found in them. It then caches the list of matching assemblies the first time
 * IXVELIOAssemblies is read. Resource searches that cached list for embedded resources, so the
 * first Resource call also triggers the scan and the construction of the bootstraps.
 */
using System;
using CyriLia.Framework;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace PelroLor.Util
{
    /// <summary>
    /// Loads all required Assemblies at startup to create a fake dependency map
    /// </summary>
    public class AssembliesUtility
    {
        public static List<Assembly> IXVELIOAssemblies { get { return listAssemblies ?? (listAssemblies = LoadAssembliesIxvelio()); } }

        private static List<Assembly> listAssemblies;
        private static List<Assembly> LoadAssembliesIxvelio()
        {
            List<Type> ListTypes = new List<Type>();

            // Only concrete public classes deriving directly from IxvelioModuleBootstrap<T> are
            // collected; deeper subclasses are skipped.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Distinct().Where(IsIxvelioAssembly))
            {
                var types = assembly.ExportedTypes
                    .Where(type => type.BaseType?.IsGenericType ?? false)
                    .Where(type => type.IsClass)
                    .Where(type => !type.IsAbstract)
                    .Where(type => type.BaseType?.GetGenericTypeDefinition() == typeof(IxvelioModuleBootstrap<>))
                    ;

                // Add the available types
                ListTypes.AddRange(types);
            }

            foreach (Type type in ListTypes)
            {
                try
                {
                    // Each bootstrap is built only for what its constructor does; the instance is
                    // thrown away, and a type whose constructor throws is skipped without stopping
                    // the others.
                    Activator.CreateInstance(type);
                }
                catch (Exception)
                {
                    continue;
                }
            }


            // The assemblies are listed again after the bootstraps are built, so the result also
            // includes any matching assembly loaded by then.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(IsIxvelioAssembly).ToList();

            // The executing assembly is added even if its name lacks IXVELIO, so that its own
            // embedded resources can be found by Resource.
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (!assemblies.Contains(currentAssembly))
            {
                assemblies.Add(currentAssembly);
            }

            return assemblies;

        }

        private static bool IsIxvelioAssembly(Assembly assembly)
        {
            return !assembly.IsDynamic && assembly.FullName.Contains("IXVELIO");
        }

        static void Load(string name, List<Assembly> list)
        {
            Assembly loadedAssembly;
            // Nothing is loaded if any assembly in list already has a full name containing name;
            // otherwise a load is attempted and any failure is ignored.
            if ((loadedAssembly = list.Find(assembly => assembly.FullName.Contains(name))) != null)
                return;

            var an = new AssemblyName(name);

            try
            {
                loadedAssembly = Assembly.Load(an);
            }
            catch (Exception)
            {

            }
        }

        public static Stream Resource(string resouceName)
        {
            Stream resourceStream = null;

            try
            {
                foreach (var currentAssembly in IXVELIOAssemblies)
                {
                    // The match is by substring, and the first hit wins in assembly order and then
                    // manifest order; for example, logo.png would match App.Images.logo.png.
                    var resource = currentAssembly.GetManifestResourceNames().ToList().Find(s => s.Contains(resouceName));

                    if (!string.IsNullOrEmpty(resource))
                    {
                        resourceStream = currentAssembly.GetManifestResourceStream(resource);
                        break;
                    }
                }

            }
            catch (Exception)
            {
                // Any exception, including one thrown by the first-access scan, makes the method
                // return null.
                resourceStream = null;
            }


            // A stream that is not already a MemoryStream is copied into one and the original is
            // disposed.
            if (resourceStream != null && !(resourceStream is MemoryStream))
            {
                var ms = new MemoryStream();
                resourceStream.CopyTo(ms);
                resourceStream.Dispose();
                resourceStream = ms;
            }

            // After CopyTo the copy's position sits at its end, so it is rewound before being
            // returned.
            if (resourceStream != null && resourceStream.CanSeek)
            {
                resourceStream.Seek(0, SeekOrigin.Begin);
            }

            return resourceStream;
        }
    }
}
