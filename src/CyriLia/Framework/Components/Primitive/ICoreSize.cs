using System;
  
namespace CyriLia.Framework.Components.Primitive
{	
	/// <summary>
	/// Representa um tamanho
	/// </summary>
	public interface ICoreSize : IDisposable
	{      

        /// <summary>
        /// Integer dimensions. The type is IDisposable, so sizes hold resources and must be
        /// disposed by their owner.
        /// </summary>
        int Width { get; set; }
       
        int Height { get; set; }
       
        /// <summary>
        /// Determina se o fator de escala de pixeis(DPI) deve ser levado em consideração para ajustar o tamanho atual de nativeObject do Size
        /// </summary>
	    bool AdjustDpi { get; set; } 
        
        /// <summary>
        /// Evento de atualização do tamanho
        /// </summary>
        event Action SizeUpdate;
    }
}
