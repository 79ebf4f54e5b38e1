/*
 * A web view that is also an ICDVView, so it loads pages, runs scripts and hosts plugins through
 * that interface. It adds InsertCordova, local-storage clearing and Unload.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace CyriLia.Framework.Components.Primitive {

    public interface ICoreWebView : ICoreView, IDisposable, ICDVView {
                
        bool ValidateTapGesture { get; set; }       

        Task<bool> InsertCordova(string uri);

        void CleanLocalStorage();

        void Unload();
    }
}
