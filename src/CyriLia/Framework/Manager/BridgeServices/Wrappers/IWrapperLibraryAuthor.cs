/*
 * Describes a library author as a system id, name, initials, and created and last-updated times,
 * all of which are settable.
 */
using System;

namespace CyriLia.Framework.Manager.BridgeServices.Wrappers
{
    public interface IWrapperLibraryAuthor
    {
        int SystemId { get; set; }

        string Name { get; set; }

        DateTime Created { get; set; }

        DateTime LastUpdated { get; set; }

        string InitialsOfName { get; set; }
    }
}
