/*
 * Registers, through the IoC attribute, the top reader-controls component, which publishes its
 * view model to CustomReaderContainer.ActiveViewModel in Setup.
 */
using CyriLia.Framework;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.ViewModels;
using System.Threading.Tasks;

namespace IXVELIOMenuStandard.Droid.Integration
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IReaderControlsTop))]
    public class CustomReaderControlsTop : IReaderControlsTop
    {
        private IReaderViewModel ViewModel { get; set; }

        public void Dispose()
        {
            ViewModel = null;
        }

        public Task Setup(IReaderViewModel container)
        {
            // Writes the same static slot as the bottom controls, so whichever Setup runs later
            // decides the active view model.
            CustomReaderContainer.ActiveViewModel = container;
            return Task.FromResult(0);
        }
    }
}
