/*
 * A helper given its web view through the write-only WebView property. It puts files, file
 * references, file content and HTML tags into the page, each as a Task<bool>.
 */
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Primitive
{
    public interface ICoreWebViewCommon : IDisposable
    {       
        void SubscribeOnCloseRequestNotification();
        
        /// <summary>
        /// Marked Obsolete; it takes the same embedded content name and uri as AddFileReferece.
        /// </summary>
        [Obsolete]
        Task<bool> InsertFile(string embeddedContentName, string uri);

        Task<bool> AddFileReferece(string embeddedContentName, string uri);

        Task<bool> InjectFileContent(string embeddedContentName);

        Task<bool> InsertHtmlTag(string uri, string tag, string tagCompare = null);  

        ICoreWebView WebView { set; }
    }
}
