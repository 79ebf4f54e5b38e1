/*
 * The constructor stores the injected instance service in a static property, which NotesLayer
 * reads to resolve all its dependencies, so this runs before any layer.
 */
using CyriLia.Framework;
using CyriLia.Framework.Manager.Instance;
using Android.Runtime;

namespace IXVELIOPinNotes.Core
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(NoteService))]
    public class NoteService
    {
        public static IInstanceService InstanceService { get; private set; }

        public NoteService(IInstanceService instanceService)
        {
            InstanceService = instanceService;
        }
    }
}
