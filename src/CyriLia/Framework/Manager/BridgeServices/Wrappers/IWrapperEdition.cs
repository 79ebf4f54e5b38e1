/*
 * Describes an edition wrapper. Through IWrapperModelJson it is populated from a JSON string or an
 * IEditionModel and turned back into a model. Its properties mirror the edition fields.
 */
using System;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices.Wrappers
{
    public interface IWrapperEdition : IWrapperModelJson<IEditionModel>
    {
        int Id { get; set; }

        int Position { get; set; }

        int LocalPosition { get; set; }

        int EstructureId { get; set; }

        string ContentUrl { get; set; }

        string Title { get; set; }

        string Sku { get; set; }

        string Isbn { get; set; }

        /// <summary>
        /// ThumbForShelf, DownloadProgressString and DownloadProgress are get-only, so callers can
        /// read them but cannot set them through the wrapper.
        /// </summary>
        string ThumbForShelf { get; }

        string Thumb { get; set; }

        string PublishedString { get; set; }

        string ModelName { get; set; }

        bool Active { get; set; }

        string DownloadProgressString { get; }

        int DownloadProgress { get; }

        bool PublicAccess { get; set; }

        string RawServerData { get; set; }

        DateTime Created { get; set; }

        DateTime LastUpdated { get; set; }
    }
}
