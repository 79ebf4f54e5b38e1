#region

using System.Collections.Generic;
using MvvmCross;
using CyriLia.Framework.Net;

#endregion

namespace CyriLia.Framework.Net
{
    [InstanceIoC]
    public class ParameterBuilder : IParameterBuilder
    {
        /// <summary>
        /// Holds every parameter added through this instance; Build returns this same list, so
        /// later Add calls also change a list already handed out.
        /// </summary>
        private readonly List<IDownloadParameter> parameters = new List<IDownloadParameter>();

        #region IParameterBuilder implementation

        /// <summary>
        /// Each call resolves a fresh parameter from the container and marks it as a plain
        /// GetOrPost; returns this builder so calls can be chained.
        /// </summary>
        public IParameterBuilder Add(string name, object value)
        {
            IDownloadParameter parameter = Mvx.IoCProvider.Resolve<IDownloadParameter>();
            parameter.Name = name;
            parameter.Value = value;
            parameter.Type = ParameterType.GetOrPost;
            parameters.Add(parameter);
            return this;
        }


        /// <summary>
        ///     Build this instance.
        /// </summary>
        public List<IDownloadParameter> Build()
        {
            return parameters;
        }

        /// <summary>
        ///     Make a new instane
        /// </summary>
        public IParameterBuilder New()
        {
            // Starts an empty builder rather than clearing this one, so lists already returned by
            // Build keep their contents.
            return new ParameterBuilder();
        }

        #endregion
    }
}
