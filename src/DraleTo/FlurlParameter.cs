/*
 * A plain name, value and type triple for a download request; HashToken concatenates its ToString
 * text, so changing that format changes every token.
 */
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Net;

namespace DraleTo
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadParameter))]
    public class FlurlParameter : IDownloadParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public ParameterType Type { get; set; }

        public override string ToString()
        {
            return $"Name: {Name} Value: {Value} Type: {Type}";
        }
    }
}
