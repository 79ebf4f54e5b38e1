/*
 * Holds the settings for one download request: URL, method, timeout, target file names, cache
 * flags, callbacks and a list of named parameters. It is registered as the IDownloadArgs
 * implementation. The two AddParameter overloads keep parameter names unique. HashToken builds a
 * text key from the URL and the parameters sorted by name, so the same request gives the same
 * token whatever order its parameters were added in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace DraleTo
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadArgs))]
    public class FlurlArguments : IDownloadArgs
    {
        public FlurlArguments()
        {
            // Parameters starts as an empty list because AddParameter and HashToken both call
            // methods on it directly.
            Parameters = new List<IDownloadParameter>();
        }

        public DownloadMethod Method { get; set; }
        public DownloadType Type { get; set; }
        public string Url { get; set; }
        public int TimeOut { get; set; }
        public string DownloadId { get; set; }
        public string SaveFileName { get; set; }


        public string TempFileName
        {
            get
            {
                // Appends ".downloading" to SaveFileName, so "a.zip" becomes "a.zip.downloading";
                // a null or empty SaveFileName is returned as it is.
                var returnFile = SaveFileName;
                if (!string.IsNullOrEmpty(returnFile))
                {
                    returnFile = $"{returnFile}.downloading";
                }

                return returnFile;
            }
        }

        public IUrlServiceModel UrlServiceModel { get; set; }
        public bool IgnoreCache { get; set; }
        public bool UpdateCacheIfPossible { get; set; }
        public List<IDownloadParameter> Parameters { get; set; }
        public Action<IDownloadProgress> DownloadProgress { get; set; }
        public Action<Stream> DataCallback { get; set; }
        public Action<IDownloadResult> Callback { get; set; }

        public IDownloadParameter AddParameter(string name, object value, ParameterType type)
        {
            // A name already present makes this return null and leaves the existing parameter
            // untouched; names are compared ordinally and case-sensitively.
            if (Parameters.Find(mod => mod.Name == name) != null) return null;

            var p = new FlurlParameter {Name = name, Value = value, Type = type};
            Parameters.Add(p);
            return p;
        }

        public IDownloadParameter AddParameter(IDownloadParameter parameter)
        {
            // On a duplicate name this returns the passed parameter even though it is not stored,
            // so the result does not show whether it was added.
            if (Parameters.Find(downloadParameter => downloadParameter.Name == parameter.Name) != null)
                return parameter;

            Parameters.Add(parameter);

            return parameter;
        }

        public string HashToken
        {
            get
            {
                // Sorting by name makes the token independent of insertion order.
                var parameters = Parameters.OrderBy(parameter => parameter.Name);

                var returnValue = $"url:{Url} - parameters:";
                // Each parameter adds its ToString text after a space, giving "url:U - parameters:
                // Name: a Value: 1 Type: T".
                returnValue = parameters.Aggregate(returnValue,
                    (current, downloadParameter) => $"{current} {downloadParameter}");

                return returnValue;
            }
        }

        public string DebuggableInfo { get; set; }
    }
}
