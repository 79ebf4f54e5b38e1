/*
 * A command naming the class and method to call, with string arguments and a callback identifier
 * for the response.
 */
using System.Collections.Generic;

namespace CyriLia.Framework.Components.ServicesBridge.Models
{
    public interface ICDVCommand
    {        
        string Class { get; set; }

        string Method { get; set; }

        List<string> Arguments { get; set; }

        string CallbackIdentifier { get; set; }        
    }
}
