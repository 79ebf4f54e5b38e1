/*
 * Serves publication JSON for a set of GET routes, each bound by a ServiceApi attribute with a
 * path template. The single-publication and group routes fetch JSON through the inherited
 * ReplaceRemoteReferencesToLocal, pass the parsed data to EditionUtil.InsertEditionInfo and
 * reserialize it. The downloaded route builds its list from editions that IEditionService reports
 * as downloaded. Every list route goes through ListEditionsResult, which turns each JSON entry
 * into an IEditionModel, synchronizes the models through IEditionService, marks them visible for
 * the route type, saves the changed ones in one repository transaction and merges edition info
 * back into the JSON. Errors after the fetch are caught inside the handlers, which then return the
 * JSON as it stood at that point.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using CyriLia.Framework.Net;
using Library.Api;
using Library.Api.Service;
using Library.Api.Util;
using Newtonsoft.Json;
using Library.Api.Interfaces;
using System.Linq;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Purchase;
using System.Threading.Tasks;

namespace Manager.Api.Service
{
    public class EditionService : BaseService, IServiceBase
    {
        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }
        IEditionService editionService { get; set; }
        ICacheFileNameBuilder cacheBuilder { get; set; }
        IEditionParser editionParser { get; set; }
        IPurchaseService purchaseService{ get; set; }
        IRepository repository{ get; set; }
        /// <summary>
        /// Resolves every dependency once per instance from the shared
        /// LibraryApiService.InstanceService container, so each of them must be registered before
        /// this service is constructed.
        /// </summary>
        public EditionService():base()
        {
            editionService = LibraryApiService.InstanceService.Resolve<IEditionService>();
            cacheBuilder = LibraryApiService.InstanceService.Resolve<ICacheFileNameBuilder>();
            editionParser = LibraryApiService.InstanceService.Resolve<IEditionParser>();
            purchaseService = LibraryApiService.InstanceService.Resolve<IPurchaseService>();
            repository = LibraryApiService.InstanceService.Resolve<IRepository>();
        }
      
        [ServiceApi(PathName = "/publications/downloaded.json", Method = DownloadMethod.GET)]
		public async Task<object> PublicationsDownloaded(ServiceApiAttribute service)
		{
			// Starts empty and is only replaced after the work succeeds, so a failure anywhere in
			// the try returns this initial value.
			string result = "";
			try
			{
				var editions = await editionService.EditionsDownloaded().ConfigureAwait(false);
				
				var editionsJsonArray = new List<object>();
				// Editions with no RawServerData are skipped, so the returned array can be shorter
				// than the list of downloaded editions.
				foreach (var e in editions)
				{
					if (!string.IsNullOrEmpty(e.RawServerData))
					{
						// The same DateFormatString is used here and when serializing below, so
						// dates are read and written as yyyy-MM-ddTHH:mm:ss with up to seven
						// fractional-second digits (trailing zeros dropped) and the zone from K.
						dynamic data = JsonConvert.DeserializeObject<dynamic>(e.RawServerData, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
						await Library.Api.Util.EditionUtil.InsertEditionInfo(data, e).ConfigureAwait(false);
						editionsJsonArray.Add(data);
					}
				}
				result = JsonConvert.SerializeObject(editionsJsonArray, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
				// The as cast yields null if the inherited call returns something other than a
				// string.
				result = await ReplaceRemoteReferencesToLocal(result).ConfigureAwait(false) as string;
			}
			catch (Exception e)
			{
			}
			return result;
		}

        [ServiceApi(PathName = "/publications/{publicationId}.json", Method = DownloadMethod.GET)]
        public async Task<object> PublicPublicationInfo(ServiceApiAttribute service)
        {
            // This call sits outside the try, so a failure while fetching propagates to the
            // caller, while a later parse or merge failure returns this fetched text unchanged.
            var result = await ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(5)) as string;
            try
            {
                dynamic data = JsonConvert.DeserializeObject<dynamic>(result, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
               
                // Uses the overload that takes the raw JSON string rather than a stored edition
                // model, as there is no model at hand on this route.
                await Library.Api.Util.EditionUtil.InsertEditionInfo(data, result).ConfigureAwait(false);               
                result = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });

            }
            catch (Exception e)
            {
                
            }
            return result;
        }
        
        [ServiceApi(PathName = "/{routeType}/publications/{publicationId}.json", Method = DownloadMethod.GET)]
        public async Task<object> PublicationInfo(ServiceApiAttribute service)
        {
            // Same flow as PublicPublicationInfo, for the route-typed path; the five-minute
            // TimeSpan is passed to the inherited fetch.
            var result = await ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(5)) as string;
            try
            {
                dynamic data = JsonConvert.DeserializeObject<dynamic>(result, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });                
                await Library.Api.Util.EditionUtil.InsertEditionInfo(data, result).ConfigureAwait(false);               
                result = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });

            }
            catch (Exception e)
            {
              
            }
            return result;
        }
        [ServiceApi(PathName = "/group/{publicationId}/publications.json", Method = DownloadMethod.GET)]
        public async Task<object> GroupPublication(ServiceApiAttribute service)
        {
            // Same fetch, merge and reserialize steps as the single-publication routes, applied to
            // the group path.
            var result = await ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(5)) as string;
            try
            {
                dynamic data = JsonConvert.DeserializeObject<dynamic>(result, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
                await Library.Api.Util.EditionUtil.InsertEditionInfo(data, result).ConfigureAwait(false);               
                result = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
               
            }
            catch (Exception e)
            {
               
            }
            return result;
        }

        [ServiceApi(PathName = "/{routeType}/publications/pages/{pageId}.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsPaginable(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/publications.json", Method = DownloadMethod.GET)]
        public Task<object> PublicPublications(ServiceApiAttribute service)
        {
            // Fixes the route type to "public", so editions listed here get VisibleInPublic set in
            // ListEditionsResult.
            return ListEditionsResult(service, "public");
        }
        [ServiceApi(PathName = "/{routeType}/publications.json", Method = DownloadMethod.GET)]
        public Task<object> Publications(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }

        [ServiceApi(PathName = "/{routeType}/publications/search.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsSearch(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/publications/facetable/search.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsSearchFacetable(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/providers/publisher/publications/search.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsSearchPublisher(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/providers/publisher_v2/publications/v2/search.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsSearchPublisherV2(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }

        [ServiceApi(PathName = "/{routeType}/publications/v3/search.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsSearchPublisherv3(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }


        [ServiceApi(PathName = "/{routeType}/categories/{categoryId}/publications.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsFromCategory(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/authors/{authorsId}/publications.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsFromAuthor(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/categories/{categoryId}/publications/{page}.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsFromCategoryWithPage(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/categories/{categoryId}/publications/pages/{page}.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsFromCategoryWithPageV2(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/publications/search.json", Method = DownloadMethod.GET)]
        public Task<object> Search(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        [ServiceApi(PathName = "/{routeType}/interests/publications.json", Method = DownloadMethod.GET)]
        public Task<object> PublicationsFromInterests(ServiceApiAttribute service, string routeType)
        {
            return ListEditionsResult(service, routeType);
        }
        /// <summary>
        /// Handles every list route: it expects a top-level JSON array of publications and, if
        /// anything in the try throws, retries the same text as an object with a publications
        /// property through ListEditionsResultWithObj.
        /// </summary>
        async Task<object> ListEditionsResult(ServiceApiAttribute service, string routeType)
		{            
            // Fetched outside the try, so a failed fetch is not caught here; it passes a
            // fifteen-minute TimeSpan.
            object result = await ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(15));
            try
            {
				// Throws when the top-level JSON is an object rather than an array, which sends
				// control to the fallback in the catch.
				var editionsInfo = JsonConvert.DeserializeObject<List<dynamic>>(result as string);

				// Maps each extracted model to the very dynamic entry it came from in
				// editionsInfo, so any change InsertEditionInfo makes to an entry shows up when
				// editionsInfo is serialized at the end. Assigning to a key that is already
				// present replaces the earlier entry.
				Dictionary<IEditionModel,dynamic> toProcess = new Dictionary<IEditionModel, dynamic>();
				foreach(var editionInfo in editionsInfo)
				{
					// Each entry is serialized back to JSON with the shared date format so
					// ExtractEdition can build an IEditionModel from it. The as cast gives null
					// for any other result, and a null key makes the dictionary assignment throw.
					var editionObj = await Library.Api.Util.EditionUtil.ExtractEdition(JsonConvert.SerializeObject(editionInfo, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" })) as IEditionModel;					
					toProcess[editionObj] = editionInfo;
				}

				// Only synchronized editions are considered below, and they are matched back to
				// extracted models by Id.
				var syncedEditions = await editionService.SynchronizeEditions(toProcess.Keys.ToList(), false).ConfigureAwait(false);
				var toUodate = new List<IEditionModel>();
				foreach(var ed in syncedEditions)
				{
					bool shouldUpdate = false;
					// The comparison is case-insensitive through ToLower. For example, "Store"
					// sets only VisibleInStore, and any route type other than public, users or
					// store changes nothing. A null routeType throws here and falls through to the
					// fallback.
					if(routeType.ToLower()=="public" && !ed.VisibleInPublic)
					{
						ed.VisibleInPublic = true;
						shouldUpdate = true;
					}
					if(routeType.ToLower()=="users" && !ed.VisibleInPrivate)
					{
						ed.VisibleInPrivate = true;
						shouldUpdate = true;
					}
					if(routeType.ToLower()=="store" && !ed.VisibleInStore)
					{
						ed.VisibleInStore = true;
						shouldUpdate = true;
					}
					if(shouldUpdate)
						toUodate.Add(ed);
				}
				// Editions whose flag was already set are left out, and when none changed no
				// transaction is opened at all.
				if(toUodate.Count > 0)
				{					
					// All changed editions are written inside one repository transaction, so the
					// visibility updates are saved together.
					await repository.InTransaction((trans)=>{
						foreach(var ed in toUodate)
						{
							ed.Update(trans);
						}
					});	
				}
				var fetchEditions = new List<System.Threading.Tasks.Task>();
				// Models that SynchronizeEditions did not return are skipped, and their JSON
				// entries go out without merged info.
				foreach (var m in toProcess.Keys)
				{
					var syncedEdition = syncedEditions.Find(ed => ed.Id == m.Id);
					if (syncedEdition != null)
					{												
						fetchEditions.Add(Library.Api.Util.EditionUtil.InsertEditionInfo(toProcess[m], syncedEdition));
					}
				}
				
				// The merges run concurrently, and serialization waits until every one of them has
				// finished.
				await System.Threading.Tasks.Task.WhenAll(fetchEditions.ToArray()).ConfigureAwait(false);				
               
                result = JsonConvert.SerializeObject(editionsInfo, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
            }
            catch (Exception e)
            {
                // Any exception in the try reaches here, not only a non-array shape, and the
                // fallback receives the text as originally fetched.
                result = await ListEditionsResultWithObj(result as string).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// Mirrors ListEditionsResult for a JSON object whose publications property holds the list,
        /// but it does not change any visibility flags. If this also fails, the input text is
        /// returned unchanged.
        /// </summary>
        private async Task<object> ListEditionsResultWithObj(string result)
        {          
           
            try
            {                
                dynamic dataObj = JsonConvert.DeserializeObject<dynamic>(result);
                var editionsInfo = dataObj.publications;

                List<string> guids = new List<string>();

                Dictionary<IEditionModel, dynamic> toProcess = new Dictionary<IEditionModel, dynamic>();

                foreach (var editionInfo in editionsInfo)
                {
                    var editionObj = await Library.Api.Util.EditionUtil.ExtractEdition(JsonConvert.SerializeObject(editionInfo, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" }));
                    toProcess[editionObj] = editionInfo;
                    // Product ids are collected per entry, giving zero to two ids for each
                    // publication.
                    guids.AddRange(ExtractEditionProducts(editionInfo));
                }

                var syncedEditions = await editionService.SynchronizeEditions(toProcess.Keys.ToList(), false).ConfigureAwait(false);

                var fetchEditions = new List<System.Threading.Tasks.Task>();
                foreach (var m in toProcess.Keys)
                {
                    var syncedEdition = syncedEditions.Find(ed => ed.Id == m.Id);
                    if (syncedEdition != null)
                    {
                        fetchEditions.Add(Library.Api.Util.EditionUtil.InsertEditionInfo(toProcess[m], syncedEdition));
                    }
                }

                await System.Threading.Tasks.Task.WhenAll(fetchEditions.ToArray()).ConfigureAwait(false);
                // Serializes the whole object, not only the publications list, so the other
                // top-level properties are kept in the response.
                result = JsonConvert.SerializeObject(dataObj, Formatting.None, new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
            }
            catch (Exception e)
            {

            }
            return result;
        }

        /// <summary>
        /// Returns the ios_product_id and then the android_product_id of one publication entry as
        /// strings. Each lookup has its own try, so a failure on the first still lets the second be
        /// read.
        /// </summary>
        private List<string> ExtractEditionProducts(dynamic data)
        {
            List<string> products = new List<string>();
            try
            {
                // A missing or null property adds nothing, so the result holds two, one or zero
                // ids.
                if (data.ios_product_id != null)
                {
                    products.Add(data.ios_product_id.ToString());
                }
            }
            catch (Exception e)
            {

            }
            try
            {
                if (data.android_product_id != null)
                {
                    products.Add(data.android_product_id.ToString());
                }
            }
            catch (Exception e)
            {

            }
            return products;
        }

    }
}
