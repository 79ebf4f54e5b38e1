/*
 * Prepares local HTML for a web view and relays close requests to it. InjectFileContent runs a
 * script embedded in the assembly directly in the view. AddFileReferece instead copies the script
 * beside a local HTML file and, through InsertHtmlTag, writes a script tag into that file's head.
 * A static semaphore shared by every instance lets only one of these operations run at a time, and
 * SubscribeOnCloseRequestNotification turns a close message from the manager into the
 * OnCloseRequest event.
 */
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.IO;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class CoreWebViewCommon : ICoreWebViewCommon, IDisposable
    {

        private const string headKey = "<head>";

        private ICoreWebView webView;
        Dictionary<string, string> servicesToRegister = new Dictionary<string, string>();

        /// <summary>
        /// Static, so file edits from every instance in the process are serialized, not only those
        /// of one instance.
        /// </summary>
        private static SemaphoreSlim insertSemaphore = new SemaphoreSlim(1);

        public event Action OnCloseRequest;

        MvxSubscriptionToken closeRequestToken;

        public ICoreWebView WebView
        {
            set
            {
                webView = value;
            }
        }

        [Obsolete("Use AddFileReferece")]
        public Task<bool> InsertFile(string embeddedContentName, string uri)
        {
            return AddFileReferece(embeddedContentName, uri);
        }

        /// <summary>
        /// Waits for the shared semaphore, does the work and releases the semaphore in finally; any
        /// exception is sent as a system message and the result is false.
        /// </summary>
        public async Task<bool> AddFileReferece(string embeddedContentName, string uri)
        {
            var status = false;

            try
            {
                await insertSemaphore.WaitAsync();

                status = await InternalAddFileReferece(embeddedContentName, uri);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
            }
            finally
            {
                insertSemaphore.Release();
            }


            return status;
        }

        public async Task<bool> InjectFileContent(string embeddedContentName)
        {
            var status = false;

            try
            {
                await insertSemaphore.WaitAsync();

                status = await InternalInjectFileContent(embeddedContentName);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
            }
            finally
            {
                insertSemaphore.Release();
            }


            return status;
        }

        /// <summary>
        /// Reads the embedded resource as text and runs it as script in the current view; a missing
        /// resource or no attached view returns false without running anything.
        /// </summary>
        private async Task<bool> InternalInjectFileContent(string embeddedContentName)
        {
            using (Stream js = AssembliesUtility.Resource(embeddedContentName))
            {
                if (js == null)
                    return false;

                using (StreamReader sr = new StreamReader(js))
                {
                    var embeddedJS = await sr.ReadToEndAsync();


                    if (webView == null)
                        return false;

                    await webView.ExecuteScript(embeddedJS);

                }
            }

            return true;
        }
        private async Task<bool> InternalAddFileReferece(string embeddedContentName, string uri)
        {
            // The fragment and one trailing slash are stripped so the URI names the HTML file
            // itself: "page.html#top" becomes "page.html".
            if (uri.Contains("#"))
                uri = uri.Substring(0, uri.IndexOf("#", StringComparison.Ordinal));

            if (uri.EndsWith("/"))
                uri = uri.Substring(0, uri.Length - 1);

            var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();

            if (!await fs.File.Exists(uri))
                return false;

            var basePath = fs.Path.FileFolder(uri);

            var findPath = fs.Path.Combine(basePath, embeddedContentName);

            // The resource is copied next to the HTML file only when no file of that name exists
            // there, so an existing copy is reused. A missing resource copies nothing, yet the tag
            // is still inserted.
            if (!await fs.File.Exists(findPath))
            {
                using (Stream js = AssembliesUtility.Resource(embeddedContentName))
                {
                    if (js != null)
                    {
                        using (var localStream = await fs.File.Create(findPath))
                        {
                            await js.CopyToAsync(localStream);
                        }
                    }
                }

            }

            // The script is referenced by its resource name, relative to the HTML file's folder,
            // where the copy above places it.
            var tag = "<script src='" + embeddedContentName + "'></script>";

            return await InsertHtmlTag(uri, tag);
        }

        /// <summary>
        /// Inserts tag right after the first "&lt;head&gt;" (matched ignoring case) unless the file
        /// already contains tagCompare, or tag itself when no tagCompare is given. For example,
        /// "&lt;head&gt;&lt;title&gt;" becomes "&lt;head&gt;&lt;script
        /// src='a.js'&gt;&lt;/script&gt;&lt;title&gt;". Returns false if reading or rewriting
        /// fails.
        /// </summary>
        public async Task<bool> InsertHtmlTag(string uri, string tag, string tagCompare = null)
        {
            tagCompare = tagCompare ?? tag;

            var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();

            String html = "";
            bool status = true;

            String fileTemp = uri + ".temp";

            try
            {
                using (Stream htmlStream = await fs.File.OpenRead(uri))
                using (StreamReader streamReader = new StreamReader(htmlStream))
                {
                    html = await streamReader.ReadToEndAsync();

                    var posHead = html.IndexOf(headKey, StringComparison.CurrentCultureIgnoreCase);

                    if (!html.Contains(tagCompare) && posHead != -1)
                    {
                        html = html.Insert(posHead + headKey.Length, tag);
                    }

                }

                // The original file is renamed to .temp before the new text is written, so the
                // catch below can rename it back if writing fails; the file is rewritten even when
                // nothing was inserted.
                await fs.File.Rename(uri, fileTemp);


                using (StreamWriter s = new StreamWriter(uri))
                {
                    await s.WriteAsync(html);
                }


            }
            catch (Exception)
            {
                status = false;
                await fs.File.Rename(fileTemp, uri);
            }


            // The backup is removed afterwards whatever happened, and any error while deleting it
            // is ignored.
            try
            {
                if (await fs.File.Exists(fileTemp))
                {
                    await fs.File.Delete(fileTemp);
                }
            }
            catch (Exception)
            {
            }

            return status;
        }

        public void SubscribeOnCloseRequestNotification()
        {
            // The handler runs on the main thread and reacts only to CloseViewOrderedByManager;
            // the token is kept so Dispose can end the subscription.
            closeRequestToken = Mvx.IoCProvider.Resolve<IMvxMessenger>()
                .SubscribeOnMainThread<IxvelioMessageInteraction>((message) =>
                {
                    if (message.Type == IXVELIOMessageType.CloseViewOrderedByManager)
                    {
                        OnCloseRequest?.Invoke();
                    }
                });
        }

        #region VIEWLIFECYCLE
        bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the first call drops the view, ends
        /// the messenger subscription and detaches event handlers.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;


            disposed = true;
            this.WebView = null;

            closeRequestToken?.Dispose();
            closeRequestToken = null;


            ClassUtilities.UnsubscribeAllEvents(this);

            servicesToRegister?.Clear();
            servicesToRegister = null;
        }
        #endregion
    }
}
