/*
 * Contract for opening editions: BuildOpenEditionArguments makes ReaderViewArguments from an
 * edition id, and OpenEdition takes those arguments; both events are marked Obsolete.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Model;
using CyriLia.Framework.ViewModels.Arguments;

namespace CyriLia.Framework.ViewModels.Services
{
	public interface IShelfService
	{
		[Obsolete]
		event Action<ReaderViewArguments> OnOpenEdition;
		[Obsolete]
		event Action<string, List<IEditionModel>> OnEditionListUpdated;

		void OpenEdition(ReaderViewArguments arguments);

		ReaderViewArguments BuildOpenEditionArguments(int editionId, bool downloadOnDemand = false, List<string> filterSections = null);
	}
}
