namespace CyriLia.Framework.Components.PrimitiveBridge
{/// <summary>
 /// Classe que representa um Video que usa conteudo do IXVELIO
 /// </summary>
    public interface IVideoBridge
    {
        /// <summary>
        /// Video playback bridge. Call LoadVideo before Play, and Unload to release the media.
        /// </summary>
        void LoadVideo(string url);

        void Unload();

        void Play();

        void Pause();
        
        void Stop();
    }
}
