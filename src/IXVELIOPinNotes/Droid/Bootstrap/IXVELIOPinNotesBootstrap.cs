/*
 * Bootstraps this module with NotesLayerDroid as its type, through the framework's generic
 * bootstrap.
 */
using CyriLia.Framework;
using Android.Runtime;
using IXVELIOPinNotes.Droid;

namespace IXVELIOPinNotes.Droid.Bootstrap
{
    [Preserve(AllMembers = true)]
    public class IXVELIOPinNotesBootstrap : IxvelioModuleBootstrap<NotesLayerDroid>
    {

    }
}
