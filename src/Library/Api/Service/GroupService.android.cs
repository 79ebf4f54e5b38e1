/*
 * Fetches group JSON through the base service's ReplaceRemoteReferencesToLocal and enriches each
 * group's publication with edition data. Each publication becomes an edition model, and the models
 * are synchronized in one batch. Any edition not yet publicly visible is flagged visible and saved
 * in a single repository transaction. Edition info is then written into the publication objects,
 * and the groups are serialized again as the response. If any step throws, the fetched content is
 * returned instead.
 */
using Library.Api.Interfaces;
using Library.Api.Util;
using Library.Api.Wrapper;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Library.Api.Service
{
    public class GroupService : BaseService, IServiceBase
    {
        private IEditionService editionService { get; set; }

        private IRepository repository { get; set; }

        public GroupService() : base()
        {
            // Both dependencies are resolved from the shared LibraryApiService container at
            // construction, so IEditionService and IRepository must already be registered there.
            editionService = LibraryApiService.InstanceService.Resolve<IEditionService>();
            repository = LibraryApiService.InstanceService.Resolve<IRepository>();
        }
        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }

        [ServiceApi(PathName = "/groups.json", Method = DownloadMethod.POST)]
        public async Task<object> PublicGroups(ServiceApiAttribute service)
        {
            // The fifteen-minute span goes to the base class's ReplaceRemoteReferencesToLocal; its
            // result is deserialized below as a JSON array of groups.
            var content = await this.ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(15));

            try
            {
                var wraps = JsonConvert.DeserializeObject<List<GroupWrapper>>(content as string);

                var dictEditionQuery = new Dictionary<IEditionModel, dynamic>();

                foreach (var wrap in wraps)
                {
                    // The fixed format writes up to seven fraction digits, dropping trailing
                    // zeros, and K appends the offset or Z, so ExtractEdition receives dates with
                    // sub-second precision.
                    var dataGet = await EditionUtil.ExtractEdition(JsonConvert.SerializeObject(wrap.Publication, Formatting.None, new JsonSerializerSettings { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" }));

                    // The value is the same Publication object the wrapper holds, so later changes
                    // to it show up when the wraps are serialized. A null key from a failed cast
                    // throws and lands in the catch. A duplicate key overwrites the earlier
                    // publication.
                    dictEditionQuery[dataGet as IEditionModel] = wrap.Publication;
                }

                var editions = await editionService.SynchronizeEditions(dictEditionQuery.Keys.ToList(), false).ConfigureAwait(false);

                var toUodate = new List<IEditionModel>();

                foreach (var ed in editions)
                {
                    var update = false;

                    // Only hidden editions are collected, so the transaction runs only when at
                    // least one visibility flag actually changed.
                    if (!ed.VisibleInPublic)
                    {
                        ed.VisibleInPublic = true;
                        update = true;
                    }

                    if (update)
                    {
                        toUodate.Add(ed);
                    }
                }

                if (toUodate.Count > 0)
                {
                    await this.repository.InTransaction(trans =>
                    {
                        foreach (var m in toUodate)
                        {
                            // Update
                            m.Update(trans);
                        }
                    });
                }

                var tasks = new List<Task>();

                foreach (var m in dictEditionQuery.Keys)
                {
                    // Matching is by Id because the synchronized list may hold different instances
                    // than the extracted keys; a key without a match gets no edition info.
                    var ed = editions.Find(edition => edition.Id == m.Id);

                    if (ed != null)
                    {
                        tasks.Add(EditionUtil.InsertEditionInfo(dictEditionQuery[m], ed));
                    }
                }

                // The inserts run concurrently and must all finish before serializing, or the
                // response could miss their changes.
                await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);

                // Update
                content = JsonConvert.SerializeObject(wraps, Formatting.None, new JsonSerializerSettings { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
            }
            catch (Exception)
            {
                // If content is not a string, the cast yields null, and null is returned.
                content = content as string;
            }

            return content;
        }

        [ServiceApi(PathName = "/groups/{groupId}.json", Method = DownloadMethod.POST)]
        public async Task<object> PublicGroup(ServiceApiAttribute service)
        {
            // Follows the same flow as PublicGroups, but for a single group object instead of an
            // array.
            var content = await this.ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(15));

            try
            {
                var wrap = JsonConvert.DeserializeObject <GroupWrapper>(content as string);

                var dictEditionQuery = new Dictionary<IEditionModel, dynamic>();

                var dataGet = await EditionUtil.ExtractEdition(JsonConvert.SerializeObject(wrap.Publication, Formatting.None, new JsonSerializerSettings { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" }));

                // A one-entry dictionary lets the batch steps below run unchanged for a single
                // group.
                dictEditionQuery[dataGet as IEditionModel] = wrap.Publication;

                var editions = await editionService.SynchronizeEditions(dictEditionQuery.Keys.ToList(), false).ConfigureAwait(false);

                var toUodate = new List<IEditionModel>();

                foreach (var ed in editions)
                {
                    var update = false;

                    if (!ed.VisibleInPublic)
                    {
                        ed.VisibleInPublic = true;
                        update = true;
                    }

                    if (update)
                    {
                        toUodate.Add(ed);
                    }
                }

                if (toUodate.Count > 0)
                {
                    await this.repository.InTransaction(trans =>
                    {
                        foreach (var m in toUodate)
                        {
                            // Update
                            m.Update(trans);
                        }
                    });
                }

                var tasks = new List<Task>();

                foreach (var m in dictEditionQuery.Keys)
                {
                    var ed = editions.Find(edition => edition.Id == m.Id);

                    if (ed != null)
                    {
                        tasks.Add(EditionUtil.InsertEditionInfo(dictEditionQuery[m], ed));
                    }
                }

                await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);

                // Update
                content = JsonConvert.SerializeObject(wrap, Formatting.None, new JsonSerializerSettings { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });
            }
            catch (Exception)
            {
                content = content as string;
            }

            return content;
        }
    }
}
