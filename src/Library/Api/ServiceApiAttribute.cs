/*
 * Describes one service call as an attribute that also serves as download arguments. Its PathName
 * may hold `{name}` placeholders, so an instance can act as a route template: CorrectService tests
 * whether another instance's path fits it, and MappedValues pulls the placeholder values out by
 * pairing '/'-separated segments. Equality rests on HashToken or a shared non-blank Name.
 * Parameters is one mutable list that AddParameter appends to and HashToken reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library.Api.Service;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace Library.Api
{
    public class ServiceApiAttribute : Attribute, IDownloadArgs {
        public string Name { get; set; }

        public DownloadType Type { get; set; }

        private string url;

        /// <summary>
        /// An explicitly set url takes precedence. Otherwise Origin and PathName are joined with no
        /// separator added, so Origin "o" and PathName "/a" give "o/a".
        /// </summary>
        public string Url
        {
            get
            {
                if (!string.IsNullOrEmpty(url))
                {
                    return url;
                }

                return Origin + PathName;
            }

            set
            {
                url = value;
            }
        }

        public string Origin { get; set; }

        public string PathName { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Id de cada uma das requisições
        /// </summary>
        public string DownloadId { get; set; }

        /// <summary>
        /// Name of file wich will be save
        /// </summary>
        public string SaveFileName { get; set; }

        public IUrlServiceModel UrlServiceModel { get; set; }

        public bool IgnoreCache { get; set; }

        public bool UpdateCacheIfPossible { get; set; }

        public DownloadMethod Method { get; set; }

        public List<IDownloadParameter> Parameters { get; set; }

        public Action<IDownloadProgress> DownloadProgress { get; set; }

        public Action<IDownloadResult> Callback { get; set; }

        /// <summary>
        /// Builds an identity key from PathName, Method and the parameters sorted by name,
        /// concatenated without separators; Origin and Url are not part of it. PathName "/a",
        /// Method GET and parameters b=2, a=1 give "/aGETa=1b=2", whatever order the parameters
        /// were added in.
        /// </summary>
        public string HashToken {
            get {
                string hash = $"{PathName}{Method}";
                if (Parameters?.Count > 0) {
                    hash = (Parameters.OrderBy(p => p.Name).Aggregate(hash, (current, parameter) => current + $"{parameter.Name}={parameter.Value}"));
                }
                return hash;
            }
        }

        public ServiceApiAttribute()
        {
            Parameters = new List<IDownloadParameter>();
        }

        /// <summary>
        /// Obtains the parameter object from LibraryApiService.InstanceService rather than naming a
        /// concrete type. It then fills the object, appends it to Parameters and returns it so the
        /// caller can adjust it further.
        /// </summary>
        public IDownloadParameter AddParameter(string name, object value, ParameterType type = ParameterType.GetOrPost) {
            IDownloadParameter parameter = LibraryApiService.InstanceService.Resolve<IDownloadParameter>();
            parameter.Name = name;
            parameter.Value = value;
            parameter.Type = type;
            Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// The download manager hands the query of a path back this way, so it must be kept.
        /// </summary>
        public IDownloadParameter AddParameter(IDownloadParameter parameter) {
            Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Here the argument is the template and this instance's PathName is the concrete path.
        /// Segments are paired by position, and a template segment holding "{" and "}" yields one
        /// key; literal text before and after the braces is stripped from the concrete segment.
        /// Template "/users/{id}.json" against "/users/42.json" gives id=42. A mismatch in segment
        /// count, or an empty path on either side, yields an empty dictionary.
        /// </summary>
        public Dictionary<string, string> MappedValues(string pathName)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(pathName) || string.IsNullOrEmpty(PathName))
            {
                return values;
            }

            string[] integratedComponents = pathName.Split("/");
            string[] dynamicComponents = PathName.Split("/");

            if (integratedComponents.Length != dynamicComponents.Length)
            {
                return values;
            }

            for (int i = 0; i < integratedComponents.Length; i++)
            {
                string current = integratedComponents[i];
                string dynamic = dynamicComponents[i];
                int indexOf = current.IndexOf("{", StringComparison.Ordinal);
                int lastIndexOf = current.IndexOf("}", StringComparison.Ordinal);
                if (indexOf == -1 || lastIndexOf == -1)
                {
                    continue;
                }

                indexOf++;

                // After the increment, indexOf points just past "{", so a value above 1 means text
                // precedes the brace. Replace removes every occurrence of that text, not only a
                // leading one. For "v{ver}" against "v2", the prefix "v" is dropped, leaving "2".
                if (indexOf > 1)
                {
                    string pre = current.Substring(0, indexOf - 1);
                    dynamic = dynamic.Replace(pre, "");
                }

                if (lastIndexOf < current.Length - 1)
                {
                    string pos = current.Substring(lastIndexOf + 1, current.Length - lastIndexOf - 1);
                    dynamic = dynamic.Replace(pos, "");
                }

                string key = current.Substring(indexOf, lastIndexOf - indexOf);
                values[key] = dynamic;
            }

            return values;
        }

        public override bool Equals(object obj) {
            if (!(obj is ServiceApiAttribute service)) {
                return false;
            }

            if (service.HashToken.Equals(HashToken)) {
                return true;
            }

            return service.Name?.Equals(Name) == true && !string.IsNullOrWhiteSpace(Name);
        }

        /// <summary>
        /// A matching non-empty Name accepts at once. Otherwise Method must match and both paths
        /// must have the same number of segments. Each segment of this template matches when it is
        /// a whole placeholder, when it equals the other segment, or when it wraps a placeholder in
        /// literal text that the other segment starts and ends with: "{id}.json" fits "42.json".
        /// </summary>
        public bool CorrectService(object obj) {
            if (!(obj is ServiceApiAttribute service))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(service.Name) && !string.IsNullOrEmpty(Name) && service.Name.Equals(Name)) {
                return true;
            }

            if (!Method.Equals(service.Method)) {
                return false;
            }

            if (string.IsNullOrEmpty(PathName) || string.IsNullOrEmpty(service.PathName)) {
                return false;
            }

            string[] first = PathName.Split('/');
            string[] second = service.PathName.Split('/');
            bool isCorrect = first.Length == second.Length;
            if (!isCorrect)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++) {
                string firstComponent = first[i];
                string secondComponent = second[i];
                if (firstComponent.StartsWith("{", StringComparison.Ordinal) && firstComponent.EndsWith("}", StringComparison.Ordinal)) {
                    continue;
                }

                if (firstComponent.Equals(secondComponent)) {
                    continue;
                }

                int index = firstComponent.IndexOf("{", StringComparison.Ordinal);
                int lastIndex = firstComponent.IndexOf("}", StringComparison.Ordinal);
                if (index != -1 && lastIndex != -1) {
                    string preComponent = firstComponent.Substring(0, index).Replace("{", "");
                    string lastComponent = firstComponent.Substring(lastIndex, firstComponent.Length - lastIndex).Replace("}", "");
                    if (index == 0 || secondComponent.StartsWith(preComponent, StringComparison.Ordinal)) {
                        if (secondComponent.EndsWith(lastComponent, StringComparison.Ordinal)) {
                            continue;
                        }
                    }
                }

                isCorrect = false;
                break;
            }

            return isCorrect;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
