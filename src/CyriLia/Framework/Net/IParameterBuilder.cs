/*
 * Fluent builder: chain Add calls, then Build the parameter list; New returns a builder.
 */
using System.Collections.Generic;

namespace CyriLia.Framework.Net
{
    public interface IParameterBuilder
    {
        IParameterBuilder Add(string name, object value);

        List<IDownloadParameter> Build();

        IParameterBuilder New();
    }
}
