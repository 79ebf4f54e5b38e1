/*
 * Registers, through the IoC attribute, a bottom reader-controls component whose only work is to
 * publish the reader view model to the static CustomReaderContainer.ActiveViewModel when Setup
 * runs.
 */
using CyriLia.Framework;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.ViewModels;
using System.Threading.Tasks;


namespace IXVELIOMenuStandard.Droid.Integration
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IReaderControlsBottom))]
    public class CustomReaderControlsBottom : IReaderControlsBottom
    {
        private IReaderViewModel ViewModel { get; set; }

        public void Dispose()
        {
            ViewModel = null;
        }

        public Task Setup(IReaderViewModel container)
        {
            CustomReaderContainer.ActiveViewModel = container;
            // Returns an already completed task, so callers awaiting Setup continue at once.
            return Task.FromResult(0);
        }
    }
}
