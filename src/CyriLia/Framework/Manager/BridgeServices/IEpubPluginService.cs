/*
 * Declares the EPUB reader command handlers, each a void method taking one TCommand. They cover
 * returning to the shelf, deleting the edition, font size and style, colour style, reading
 * orientation, opening links, summaries, chapters and highlights.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IEpubPluginService<in TCommand> : IEpubPlugin, ICDVPlugin, IDisposable
    {
        void BackToShelf(TCommand command);

        void DeleteEdition(TCommand command);

        void IncreaseFontSize(TCommand command);

        void DecreaseFontSize(TCommand command);

        void ChangeColorStyle(TCommand command);

        void ChangeFontStyle(TCommand command);

        void ChangeReadingOrientation(TCommand command);

        void OpenUrl(TCommand command);

        void Summaries(TCommand command);

        void GoToChapter(TCommand command);

        void Highlights(TCommand command);

        void GoToHighlight(TCommand command);
    }
} 
