/*
 * Gives static access to the injected instance service: the container builds this singleton, its
 * constructor publishes itself in Instance, and Resolve forwards to the service. Instance is null
 * until that construction has run.
 */
using CyriLia.Framework;
using CyriLia.Framework.Manager.Instance;

namespace Cordova.Droid
{
	[IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(InstanceContainer))]
	public class InstanceContainer
	{
		public static InstanceContainer Instance;

		private IInstanceService instanceService;

		public InstanceContainer(IInstanceService instanceService)
		{
			this.instanceService = instanceService;
			InstanceContainer.Instance = this;
		}

		public T Resolve<T>() where T:class
		{
			return instanceService.Resolve<T>();
		}
	}
}
