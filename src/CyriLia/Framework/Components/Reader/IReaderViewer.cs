/*
 * Base contract for readers. Setup takes the IReaderViewModel, InitViewer runs asynchronously, and
 * ShowPageId goes to a page by id and returns an int. Margins are given as points, and Edition is
 * read-only.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.ViewModels;

namespace CyriLia.Framework.Components.Reader
{
    /// <summary>
    /// Handler type for IIxvelioContentViewer events, which pass the viewer itself.
    /// </summary>
    public delegate void ReaderHandler(IReaderViewer readerViewer);

	public interface IReaderViewer: ICoreViewController
	{
	    ICorePoint LeftAndTopMargin { get; set; }

	    ICorePoint RightAndBottomMargion { get; set; }

		void Setup(IReaderViewModel readerViewModel);

        Task InitViewer();

        int ShowPageId(int pageId, bool animated);        

        IEditionModel Edition { get; }

        InterfaceOrientation Orientation { get; set; }

        bool DisabledSlideMenu { get; set; }	
	}
}
