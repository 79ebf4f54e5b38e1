/*
 * Turns a command into a ServiceApiAttribute by reading its first argument as ServiceApiWrapper
 * JSON and awaiting Result.
 */
using System.Threading.Tasks;
using Library.Api.Wrapper;
using Newtonsoft.Json;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace Library.Api.Util
{
    public static class CommandUtil
    {
        public static async Task<ServiceApiAttribute> Convert(ICDVCommand command)
        {
            ServiceApiAttribute result = null;
            if (command?.Arguments?.Count > 0) {
                try {
                    result = await JsonConvert.DeserializeObject<ServiceApiWrapper>(command.Arguments[0]).Result();
                } catch (System.Exception) {
                    result = null;
                }
            }
            return result;
        }
    }
}
