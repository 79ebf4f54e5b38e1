using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader
{
    public class MyWebViewClient : WebViewClient
    {
        public Action OnLoadFinished;
        public Action OnLoadStarted;
        public Action<string> OnHighlightRequest;
        public Action<List<string>> OnPageView;

        public MyWebViewClient(IntPtr ptr, JniHandleOwnership jni) : base(ptr, jni)
        {

        }

        public MyWebViewClient(IInstanceService instanceService)
        {
            InstanceService = instanceService;
        }

        /// <summary>
        /// Clears the handlers so the delegates no longer reference their targets.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            OnLoadFinished = null;
            OnLoadStarted = null;
            OnHighlightRequest = null;
            OnPageView = null;
        }

        /// <summary>
        /// about:blank loads raise nothing.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (url.ToString() != "about:blank")
                OnLoadFinished?.Invoke();
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            if (url.ToString() != "about:blank")
                OnLoadStarted?.Invoke();
        }

        /// <summary>
        /// Returning null lets the WebView fetch every resource itself.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            return null;
        }

        private IInstanceService InstanceService { get; set; }

        private bool CheckHighlight(string url)
        {
            string find = "highlight";
            var lower = url.ToLower();
            if (!lower.StartsWith(find, StringComparison.Ordinal)) return false;
            var index = url.IndexOf("://", StringComparison.Ordinal) + 3;
            var cfi = url.Substring(index);
            OnHighlightRequest?.Invoke(cfi);
            return true;
        }

        private bool CheckEpubPageView(string url)
        {
            string find = "activepages";
            var lower = url.ToLower();
            if (!lower.StartsWith(find, StringComparison.Ordinal)) return false;
            var split = new string[] { "%2C" };
            var index = url.IndexOf("://", StringComparison.Ordinal) + 3;
            var list = url.Substring(index).Split(split, StringSplitOptions.RemoveEmptyEntries).ToList();
            OnPageView?.Invoke(list);
            return true;
        }

        private bool CheckLinkEpub(string url)
        {
            if (!url.StartsWith("http", StringComparison.InvariantCulture)) return false;
            var index = url.IndexOf("/", Math.Min(10, url.Length), StringComparison.InvariantCulture);
            // A link with no path after its host ("https://example.org") is not a place in the book.
            if (index < 0) return false;
            var cfi = url.Substring(index, url.Length - index);
            var data = new string[]{cfi,"true"};
            var messageInteraction = InstanceService.Resolve<IRDPMessageInteraction>();
            messageInteraction.Type = IXVELIOMessageType.AttemptLinkEpub;
            messageInteraction.Data = data;
            messageInteraction.Send();
            return true;
        }

        /// <summary>
        /// Keeps the reader's slide menu disabled for time seconds, 0.4 by default, then enables it
        /// again.
        /// </summary>
        private async void TemporaryDesableSlideMenuReader(double time = 0.4)
        {
            var reader = InstanceService.Resolve<IGlobalInstances>().Get<IReaderViewer>();
            reader.DisabledSlideMenu = true;
            await Task.Delay(TimeSpan.FromSeconds(time));
            reader.DisabledSlideMenu = false;
        }

        /// <summary>
        /// Runs all three checks in turn. Returning true for every URL stops the WebView from
        /// navigating anywhere by itself.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            if (CheckHighlight(url))
            {
                view.LoadUrl("javascript:true");
                TemporaryDesableSlideMenuReader();
            }
            if (CheckEpubPageView(url))
            {
                view.LoadUrl("javascript:true");
            }
            if (CheckLinkEpub(url))
            {
                view.LoadUrl("javascript:true");
            }
            return true;
        }

        /// <summary>
        /// Same routing for the older string overload.
        /// </summary>
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (CheckHighlight(url))
            {
                view.LoadUrl("javascript:true");
                TemporaryDesableSlideMenuReader();
            }
            if (CheckEpubPageView(url))
            {
                view.LoadUrl("javascript:true");
            }
            if (CheckLinkEpub(url))
            {
                view.LoadUrl("javascript:true");
            }
            return true;
        }
    }
}
