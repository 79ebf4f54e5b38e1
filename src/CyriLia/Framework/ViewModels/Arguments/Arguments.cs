/*
 * Property bags handed to view models on navigation; ShelfService builds ReaderViewArguments, and
 * the web and learning player view models read theirs in Initialize.
 */
using System.Collections.Generic;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.ViewModels.Arguments
{
    public class ReaderViewArguments
    {
        public int EditionId { get; set; }

        public bool DownloadOnDemand { get; set; }
        
        /// <summary>
        /// May be null, which is BuildOpenEditionArguments' default.
        /// </summary>
        public List<string> FilterSections { get; set; }
    }

	public class ModalArguments
	{
		public string ModalToken { get; set; }
    }

    public class WebPlayerViewArguments
    {
        public string ContentManagerUrl { get; set; }

        public string SideMenuUrl { get; set; }
    }

    public class ExternalLinkViewArguments
    {
        public string Url { get; set; }
    }

    public class LearningPlayerViewArguments
    {
        public IOfferModel Offer { get; set; }
    }
}
