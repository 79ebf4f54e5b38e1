/*
 * Declares the learning player plugin. It exposes read-only layout values and content indexes,
 * plus settable callbacks for config updates, showing or hiding content by rectangle, requesting
 * content by index, and requesting animations. It also offers generic content-info requests, and
 * ILearningPlayerPluginService adds the command handlers.
 */
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface ILearningPlayerPlugin : ICDVPlugin, IDisposable
    {
        /// <summary>
        /// The margins and Width are get-only ints, so callers can read the layout from the plugin
        /// but cannot set it through this interface.
        /// </summary>
        int MarginTop { get; }

        int MarginBottom { get; }

        int MarginLeft { get; }

        int MarginRight { get; }

        int Width { get; }

        int TotalIndex { get; }

        int CurrentIndex { get; }

        bool ContentManager { get; }

        Action ConfigUpdated { get; set; }

        Action<ICoreRect> ShowOrHideContent { get; set; }

        Action<int> RequestContent { get; set; }

        Action<List<ICoreViewAnimation>> RequestAnimation { get; set; }

        /// <summary>
        /// The caller chooses T on each call. One overload takes an int contentIndex, and the other
        /// takes a JSON string.
        /// </summary>
        Task<T> RequestContentInfo<T>(int contentIndex);

        Task<T> RequestContentInfo<T>(string contentJson);

        void ActiveContentIndex(int index); 
    }

    public interface ILearningPlayerPluginService<in TCommand> : ILearningPlayerPlugin, ICDVPlugin, IDisposable
    {
        void Setup(TCommand command);
        
        void ShowOrHide(TCommand command);

        void ShowContent(TCommand command);

        void ContentInfoRequestHandler(TCommand command);
        
        void ContentInfo(TCommand command);

        void ActiveContentHandler(TCommand command);

        void RegisterActiveOffer(TCommand command);

        void RegisterInteraction(TCommand command);

        void Animate(TCommand command);
    }
}
