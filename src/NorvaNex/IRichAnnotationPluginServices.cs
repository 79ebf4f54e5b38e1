/*
 * Declares disposable plugin services in which each of the seven operations takes one command of
 * type T and returns nothing.
 */
using System;
namespace NorvaNex
{
    public interface IRichAnnotationPluginServices<T>: IDisposable
    {
        void PreviewPage(T command);
        void GetContent(T command);
        void SetContent(T command);
        void PageScale(T command);
        void Close(T command);
        void RegisterToolsHandler(T command);
        void RegisterConnectionStatus(T command);
    }
}
