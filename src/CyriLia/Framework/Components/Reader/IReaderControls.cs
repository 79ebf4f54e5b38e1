/*
 * Disposable reader controls set up asynchronously from an IReaderViewModel.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.ViewModels;

namespace CyriLia.Framework.Components.Reader
{
	public interface IReaderControls: IDisposable
	{				
        Task Setup(IReaderViewModel container);		                      
	}
}
