using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.Utilities
{
    /// <summary>
    /// URL helpers for downloads: validity, query parameters and the address without its query.
    /// </summary>
    public static class UriUtilitie
    {
        /// <summary>
        /// True when the arguments carry an absolute URL.
        /// </summary>
        public static bool IsValid(IDownloadArgs args)
        {
            return args != null && Uri.TryCreate(args.Url, UriKind.Absolute, out _);
        }

        /// <summary>
        /// The query's name=value pairs, unescaped, as request parameters. For example,
        /// "http://h/p?a=1&amp;b=x%20y" gives a=1 and b="x y".
        /// </summary>
        public static IEnumerable<IDownloadParameter> ExtractParameters(this string url)
        {
            var index = url?.IndexOf('?') ?? -1;
            if (index < 0)
                return Enumerable.Empty<IDownloadParameter>();

            return url.Substring(index + 1)
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair =>
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    var parameter = Mvx.IoCProvider.Resolve<IDownloadParameter>();
                    parameter.Name = Uri.UnescapeDataString(parts[0]);
                    parameter.Value = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
                    parameter.Type = ParameterType.GetOrPost;
                    return parameter;
                })
                .ToList();
        }

        public static string UrlWithoutQuery(this string url)
        {
            var index = url?.IndexOf('?') ?? -1;
            return index < 0 ? url : url.Substring(0, index);
        }
    }
}
