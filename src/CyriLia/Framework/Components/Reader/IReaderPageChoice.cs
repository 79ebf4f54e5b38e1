/*
 * A component offering page models in Options, starting from InitSelection. ChoiceType is Single,
 * Multiple, Bookmark or StatePage, and SelectionResult is a task yielding a list of page models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Reader
{
	public enum ChoiceType
	{
		Single,
		Multiple,
		Bookmark,
		StatePage
	}

    public interface IReaderPageChoice : Generic.ICoreComponent
	{
        List<IPageModel> Options { get; set; }

        List<IPageModel> InitSelection { get; set; }
		
		ChoiceType ChoiceType { get; set; }
		
        Task<List<IPageModel>> SelectionResult { get; }
	}
}
