using System.Collections.Generic;

namespace CyriLia.Framework.Net
{
    /// <summary>
    /// The requests that share one download token: the first one downloads, and every one of them
    /// gets the result through its own callback.
    /// </summary>
    public class DownloadItem
    {
        public DownloadItem(string token, IDownloadArgs args)
        {
            Token = token;
            Downloads = new List<IDownloadArgs> { args };
        }

        public string Token { get; }

        public List<IDownloadArgs> Downloads { get; }

        public void AddDownload(IDownloadArgs args)
        {
            lock (Downloads)
                Downloads.Add(args);
        }

        public void NotifyResult(IDownloadResult result)
        {
            List<IDownloadArgs> downloads;
            lock (Downloads)
                downloads = new List<IDownloadArgs>(Downloads);

            foreach (var args in downloads)
                args.Callback?.Invoke(result);
        }
    }
}
