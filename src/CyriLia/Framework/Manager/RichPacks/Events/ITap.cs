using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Manager.RichPacks.Events
{
    using System;

    /// <summary>
    /// Touch area inside a subview; Type decides what tapping it does.
    /// </summary>
    public interface ITap : ISub
    {
        /// <summary>
        /// Identificador do tap.
        /// </summary>
        String Id { get; set; }

        /// <summary>
        /// Vídeo autoplay ao abrir página.
        /// </summary>
        bool StartAuto { get; set; }

        /// <summary>
        /// Propriedade ainda não implementada, porém seu sentido é trocar
        /// o posicionamento para absoluto de acordo com a coordenada do iPad.
        /// </summary>
        bool AbsolutePosition { get; set; }

        /// <summary>
        /// O nome do tap é utilizado apenas no cliente iOS.
        /// </summary>
        object Name { get; set; }

        /// <summary>
        /// Nome do componente.
        /// </summary>
        string RichElementName { get; }

        /// <summary>
        /// Tipo do evento do tap.
        /// </summary>
        TapEventType Type { get; set; }

        /// <summary>
        /// Coordenadas do link dentro da página.
        /// </summary>
        ICoreRect RectLink { get; set; }

        /// <summary>
        /// Conteúdo do link, caso seja uma URL.
        /// </summary>
        string Content { get; set; }

        /// <summary>
        /// Uri, Title and Target describe the destination the tap opens.
        /// </summary>
        String Uri { get; set; }

        String Title { get; set; }

        String Target { get; set; }

        /// <summary>
        /// Delay para a execução do comando.
        /// </summary>
        double Delay { get; set; }
    }
}
