/*
 * Holds a download token with its expiry. It counts as valid only when the token is non-empty and
 * the local time is not later than ExpireAt.
 */
using System;

namespace CyriLia.Framework.Manager.Content
{
    public class ContentDownloadAccess : IContentDownloadAccess
    {
        public string Token { get; set; }
        public DateTime ExpireAt { get; set; }

        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Token))
                return false;

            return DateTime.Now <= ExpireAt;
        }
    }
}
