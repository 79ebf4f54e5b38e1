namespace CyriLia.Framework.Components.PrimitiveBridge
{/// <summary>
 /// Classe que representa um Audio que usa conteudo do IXVELIO
 /// </summary>
    public interface IAudioBridge
    {
        /// <summary>
        /// Audio playback. Load a URI before Play.
        /// </summary>
        void LoadUri(string uri);

        void Play();

        void Pause();

        void Stop();

        /// <summary>
        /// Dispose(bool) follows the .NET dispose pattern. It is called with true from explicit
        /// disposal, where managed resources are released.
        /// </summary>
        void Dispose(bool disposing);
        
    }
}
