/*
 * Routes Cordova commands to a fixed list of API services and sends results back through the
 * owning plugin. Process converts a command into a ServiceApiAttribute, ProcessToServices offers
 * it to each service's Intercept delegate and then to its attributed methods, and Response turns
 * the result into a Cordova reply. Failures fall back to LibraryApiService.ResolveService. The
 * plugin and service list are shared by every command until Dispose clears them.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Library.Api.Service;
using Library.Api.Interfaces;
using System.Reflection;
using Newtonsoft.Json;

namespace Library.Api.Plugin
{
    public class LibraryPluginCommon : IDisposable
    {

        /// <summary>
        /// Services are tried in the order LoadServices adds them, and the first match wins.
        /// </summary>
        List<IServiceBase> Services { get; }

        ICDVPlugin Plugin { get; set; }

        public LibraryPluginCommon(ICDVPlugin plugin)
        {
            Services = new List<IServiceBase>();
            this.Plugin = plugin;
            LoadServices();
        }

        void LoadServices()
        {

            Services.Add(new Manager.Api.Service.UserService());
            Services.Add(new Manager.Api.Service.EditionService());
            Services.Add(new EditionChangesServices());
            Services.Add(new StoreService());
            Services.Add(new FavoriteService());
            Services.Add(new CommonAppServices());
            Services.Add(new GroupService());
        }
        public void Dispose()
        {

            Plugin = null;
            foreach (var item in Services)
            {
                item.Dispose();
            }
            Services.Clear();
        }
        /// <summary>
        /// The caller gets no task back, so replies arrive only through Response; a command that
        /// converts to null is reported as INVALID_ACTION before any service is tried.
        /// </summary>
        public async void Process(ICDVCommand command)
        {


            var serviceInfo = await Util.CommandUtil.Convert(command);

            if (serviceInfo == null)
            {
                Response(command, CDVResponseStatus.INVALID_ACTION);
                return;
            }

            try
            {

                var response = await ProcessToServices(serviceInfo, Services, command);

                // A null result sends no reply here; methods that stream through their
                // Action<string> callback or return something other than Task<object> end this
                // way.
                if (response == null) return;

                Response(command, CDVResponseStatus.OK, response);

            }
            catch (Util.CustomException ex)
            {
                // CustomException is reported to JavaScript as ERROR with only its message text.
                Response(command, CDVResponseStatus.ERROR, ex.Message);
            }
            catch (Exception)
            {
                try
                {
                    // Any other failure, including no matching service, retries through the static
                    // ResolveService and reports its result as OK.
                    var r = await LibraryApiService.ResolveService(serviceInfo);
                    Response(command, CDVResponseStatus.OK, r);
                }
                catch (Exception e)
                {

                    Response(command, CDVResponseStatus.ERROR, e);
                }
            }


        }

        async Task<object> ProcessToServices(ServiceApiAttribute serviceInfo, List<IServiceBase> services, ICDVCommand command)
        {
            foreach (var item in services)
            {
                // A non-null task from Intercept ends the search at once, before this service's
                // own methods are examined.
                var responseIntercept = item.Intercept?.Invoke(serviceInfo);

                if (responseIntercept != null)
                {
                    return await responseIntercept;
                }
                // Callback for partial results: keepCallback true keeps the JavaScript callback
                // open so a method can send several OK strings.
                Action<string> response = (str) => { Response(command, CDVResponseStatus.OK, str, true); };
                // Templates with fewer placeholders are tried first, so a literal route such as
                // /{routeType}/publications/search.json is not taken by
                // /{routeType}/publications/{publicationId}.json.
                foreach (var method in item.GetType().GetMethods().OrderBy(m => m.GetCustomAttribute<ServiceApiAttribute>()?.PathName?.Count(c => c == '{') ?? 0))
                {
                    var attribute = method.GetCustomAttribute<ServiceApiAttribute>();
                    if (attribute == null) continue;

                    if (attribute.CorrectService(serviceInfo))
                    {

                        var parameters = method.GetParameters();


                        var objects = new object[parameters.Length];

                        // Values taken from the request using this method's PathName; string
                        // parameters are filled from it by parameter name.
                        var values = serviceInfo.MappedValues(attribute.PathName);

                        for (var i = 0; i < parameters.Length; i++)
                        {
                            var param = parameters[i];
                            var type = param.ParameterType.FullName;
                            object toAdd = null;


                            // Arguments are matched by exact type: the request attribute, the
                            // callback, the values collection, or a string under the parameter's
                            // name; anything else gets null. A method (string publicationId,
                            // Action<string> cb) receives values["publicationId"] and the
                            // callback.
                            if (param.ParameterType == serviceInfo.GetType())
                            {
                                toAdd = serviceInfo;
                            }
                            else if (param.ParameterType == response.GetType())
                            {
                                toAdd = response;
                            }
                            else if (param.ParameterType == values.GetType())
                            {
                                toAdd = values;
                            }
                            else if (param.ParameterType == typeof(string) && values.ContainsKey(param.Name))
                            {
                                toAdd = values[param.Name];
                            }

                            objects[i] = toAdd;
                        }

                        // Only a Task<object> result is awaited; a void method or another return
                        // type gives null.
                        var invoke = method.Invoke(item, objects) as Task<object>;

                      
                        return invoke != null ? await invoke.ConfigureAwait(false) : null;
                    }


                }

            }
            // Reached when no service intercepts or has a matching method; Process catches this
            // and tries ResolveService.
            throw new Exception("serviço não processado");
        }
        void Response(ICDVCommand command, CDVResponseStatus status, object content = null, bool keepCallback = false)
        {
            string stringContent = null;
            if (content != null)
            {
                // Strings and int, float or double values go out as raw text, so "abc" is sent
                // unquoted and 5 as "5"; other objects become JSON with ISO 8601 style dates
                // carrying optional fractional seconds and zone.
                if (content is string || content is int || content is float || content is double)
                {
                    stringContent = content.ToString();
                }
                else
                {
                    stringContent = JsonConvert.SerializeObject(content, Formatting.None, new JsonSerializerSettings()
                    {
                        DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"
                    });
                }


            }

            Console.WriteLine("response: " + stringContent);
            // Without content only the status is sent, keeping the callback open only when
            // keepCallback is set.
            if (stringContent == null)
            {
                Plugin.ResponseWithStatus(status, command.CallbackIdentifier, keepCallback);

            }
            else
            {
                Plugin.ResponseWithStatusAsString(status, command.CallbackIdentifier, stringContent, keepCallback);


            }
        }


    }
}
