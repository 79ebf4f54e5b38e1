/*
 * A video view. LoadUri returns a task for loading the media, and Play, Pause and Stop drive
 * playback. PlayListen and StopListen are events, and HideControllers and Repeat are flags.
 */
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Primitive
{	
	public interface ICoreVideo: ICoreView, IDisposable
	{
		event VideoHandler PlayListen;		
		event VideoHandler StopListen;				

		bool HideControllers { get; set; }
		
		bool Repeat { get; set; }
		
		/// <summary>
		/// Load the specific media
		/// </summary>
		/// <returns>Tarefa de carregamento</returns>
        Task LoadUri  (string uri);

        void Unload();
		
		void Play ();
		
		void Pause();
		
		void Stop ();

        void Redraw();
	}
}
