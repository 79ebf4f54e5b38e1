/*
 * Contract for an asset request: its name, action and argument list, with Resolve taking a URI
 * string and reporting success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Manager.Assets
{
    public interface IAssetArguments
    {
        string Name { get; set; }

        string Action { get; set; }

        List<object> Arguments { get; }

        Task<bool> Resolve(string uri);
    }
}
