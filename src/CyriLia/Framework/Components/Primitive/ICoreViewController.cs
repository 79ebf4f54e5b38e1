using System;

namespace CyriLia.Framework.Components.Primitive
{	
	/// <summary>
	/// Controlador do elemento. Esta classe tem a função de controlar o elemento principal
	/// </summary>
	public interface ICoreViewController: IDisposable
	{
		#region Propriedades
	
        /// <summary>
        /// Elemento principal do controlador. 
        /// </summary>
        ICoreView View { get; }
		#endregion
		
	}
}
