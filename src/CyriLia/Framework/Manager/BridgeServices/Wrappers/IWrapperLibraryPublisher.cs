/*
 * Describes a library publisher with a name, Cnpj, website, slug, system id and timestamps. Every
 * property is settable.
 */
using System;

namespace CyriLia.Framework.Manager.BridgeServices.Wrappers
{
    public interface IWrapperLibraryPublisher
    {
        string Name { get; set; }

        string Cnpj { get; set; }

        string Website { get; set; }

        string Slug { get; set; }

        int SystemId { get; set; }

        DateTime Created { get; set; }

        DateTime LastUpdated { get; set; }
    }
}
