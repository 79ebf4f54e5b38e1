/*
 * Boots the MvvmCross application. Initialize runs in a fixed order: it installs the TLS
 * certificate check, sets the Json.NET defaults, sets the console log provider and registers the
 * file system singleton, and then makes AppConfigViewModel the start screen. Startup then scans
 * each assembly in AssembliesUtility.IXVELIOAssemblies. It registers that assembly's types marked
 * with LazySingletonIoC or InstanceIoC in the IoC container, so they can be resolved by interface
 * or by a declared specific type.
 */
using System;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using CyriLia.Framework.ViewModels;
using Android.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyriLia.Framework.Utilities;
using System.Net;
using CyriLia.Framework.Log;
using CyriLia.Framework.Utils;
using CyriLia.Framework.IO;
using Newtonsoft.Json;
using CyriLia.Framework.Security;

namespace CyriLia.Framework
{
    [Preserve(AllMembers = true)]
	public class App : MvxApplication
    {

	    public static string ConfigServerAddress = null;
		public Action ModulesLoaded;

		public override void Initialize()
		{
		    ConfigureSSLCertificateValidationPolicy();
		    ConfigureDefaultJsonSettings();
            HandlerAssemblies();
			ConfigureInitialViewModel();
		}

		void ConfigureInitialViewModel()
        {
	        RegisterAppStart<AppConfigViewModel>();
		}

        void ConfigureDefaultJsonSettings()
        {
            void HandlerError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
            {
            }
            // These defaults apply to every JsonConvert call made without explicit settings.
            // Reference loops and unknown members are skipped, null properties are not written,
            // default values are written, and dates use the day/month/year pattern. HandlerError
            // leaves the error unhandled, so Json.NET still throws.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include,
                Error = HandlerError,
                DateFormatString = "dd/MM/yyyy"

            };
        }

        void ConfigureSSLCertificateValidationPolicy()
        {
            // The handler is added to the process-wide ServicePointManager callback. A certificate
            // passes only when the platform reports no policy errors and no chain element has an
            // UntrustedRoot status.
            ServicePointManager.ServerCertificateValidationCallback += delegate (
            object sender,

            System.Security.Cryptography.X509Certificates.X509Certificate certificate,

            System.Security.Cryptography.X509Certificates.X509Chain chain,

            System.Net.Security.SslPolicyErrors sslPolicyErrors){

                // With enableSSL fixed at 1, the check below always runs.
                int enableSSL = 1;
                bool isValidSsl = false;

                if(enableSSL != 0)
                {
                    isValidSsl = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        if (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot)
                        {
                            isValidSsl = false;
                            break;
                        }
                    }
                }

                return isValidSsl;
            };
        }

	    void HandlerAssemblies()
	    {
	        LogManager.Provider = new ConsoleLogProvider();
			// Every resolve of IRDPFileSystem returns this same SecureFileSystem instance.
			Mvx.IoCProvider.RegisterSingleton(typeof(IRDPFileSystem), new SecureFileSystem());
	    }

		public override async System.Threading.Tasks.Task Startup()
		{
			await base.Startup();
			// Runs after the base startup, once for each assembly in the list.
			AssembliesUtility.IXVELIOAssemblies.ForEach(LoadInstance);
		}

		public void LoadInstance(Assembly assembly)
		{
			var types = (IList<Type>)assembly.ExportedTypes;

			if(types == null || types.Count == 0)
			{
				return;
			}

			var lazySingelton = types.WithAttribute<LazySingletonIoCAttribute>().AsInterfaces().ToList();
			var lazySingeltonNonInterfaces = types.WithAttribute<LazySingletonIoCAttribute>().AsTypes().ToList();
			var instances = types.WithAttribute<InstanceIoCAttribute>().AsInterfaces().ToList();

			//Update the types when the property SpecificType is used
			foreach (var pair in lazySingelton)
			{
				var attribute = pair.ImplementationType.GetCustomAttribute<LazySingletonIoCAttribute>();

				// A SpecificType replaces every discovered interface with that single service
				// type.
				if (attribute?.SpecificType != null)
				{
					pair.ServiceTypes.Clear();
					pair.ServiceTypes.Add(attribute.SpecificType);
					continue;
				}

				// Otherwise only interfaces whose full name contains CyriLia.Framework are kept,
				// so an interface such as System.IDisposable is not registered.
				pair.ServiceTypes.RemoveAll(type => !type.FullName.Contains("CyriLia.Framework"));
			}

			foreach (var pair in instances)
			{
				var attribute = pair.ImplementationType.GetCustomAttribute<InstanceIoCAttribute>();

				// Same rule as above. For example, ActivityModel declares SpecificType
				// IActivityModel, so it is registered only under IActivityModel, with a new
				// instance per resolve.
				if (attribute?.SpecificType != null)
				{
					pair.ServiceTypes.Clear();
					pair.ServiceTypes.Add(attribute.SpecificType);
					continue;
				}

				pair.ServiceTypes.RemoveAll(type => !type.FullName.Contains("CyriLia.Framework"));
			}

			lazySingeltonNonInterfaces.RegisterAsDynamic();
			// This runs after the dynamic registration of the same concrete types. So a class
			// whose SpecificType names itself, as LearningServiceLegacy does, ends with its lazy
			// singleton registration last.
			lazySingelton.RegisterAsLazySingleton();
			instances.RegisterAsDynamic();
		}
	}
}
