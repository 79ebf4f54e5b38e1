/*
 * Stores and retrieves PDF page highlights, and tracks whether each one still needs syncing. Read
 * queries go through the repository and only return highlights whose credential level is among the
 * current user's active levels. Writes go through each model's own Insert and Update, either one
 * at a time or grouped in a repository transaction. A highlight is pending sync when it was
 * updated after its last sync, or never synced, and is not in edit mode. Removal flags the row as
 * deleted and starts a sync.
 */
using MvvmCross;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Highlight
{
    [LazySingletonIoC(SpecificType = typeof(IHighlightService))]
    public class HighlightService : IHighlightService
    {
        private readonly IRepository repository;
        private readonly IAuthService authService;

        public string[] ColorOptions { get; }

        public HighlightService(IRepository repository, IAuthService authService)
        {
            this.repository = repository;
            this.authService = authService;
            // Five hex color strings; the legacy annotation conversion uses the first one as its
            // default color.
            this.ColorOptions = new string[5] { "#FCF339", "#9AF339", "#E19824", "#D55A60", "#D082F3" };
        }

        public async Task<List<IHighlightPdfModel>> Models(IPageModel model)
        {
            // The active level ids are collected into a list that the query tests with Contains,
            // so highlights under inactive levels are excluded.
            var levels = await authService.ActiveLevels();
            var list = new List<int>();

            var edition = await model.Edition();
            levels.ForEach(obj => list.Add(obj.Id));
            // A highlight matches the page's edition by either its foreign key or its content uid.
            // Both orientations are cast to int, so only their underlying numbers must be equal.
            List<HighlightPdfModel> all = await repository
                .Execute<HighlightPdfModel>(ann => !ann.Deleted
                    && (ann.EditionFk == model.EditionFK
                    || ann.ContentUid == edition.Uid)
                    && ann.PageSet == model.PageSetId
                    && (int)ann.Orientation == (int)model.Orientation
                    && list.Contains(ann.CredentialLevelFk))
                .ConfigureAwait(false);

            return new List<IHighlightPdfModel>(all);
        }

        public async Task<IHighlightPdfModel> PendingSync()
        {
            var all = await repository.GetAll<HighlightPdfModel>().ConfigureAwait(false);
            // Find returns the first match, or null when there is none. For example, LastUpdate
            // 10:05, LastSync 10:00 and EditMode false is returned; the same record with EditMode
            // true is skipped.
            return all.Find(a => (a.LastUpdate > a.LastSync || a.LastSync <= DateTime.MinValue) && a.EditMode == false);
        }

        public async Task<bool> SetAsSynchronized(IHighlightPdfModel model)
        {
            // Giving both timestamps the same instant makes LastUpdate > LastSync false and
            // LastSync greater than MinValue, so PendingSync stops returning this record.
            model.LastUpdate = DateTime.Now;
            model.LastSync = model.LastUpdate;
            return await repository.Update(model as HighlightPdfModel).ConfigureAwait(false);
        }

        [Obsolete]
        public IHighlightPdfModel HighlightFrom(IAnnotationModel annotation)
        {
            // Annotations with no content yield null, and Create drops these.
            if (annotation == null || string.IsNullOrEmpty(annotation.Content))
                return null;

            // The instance comes from the IoC container, so its concrete type is whichever one is
            // registered for the interface.
            var model = Mvx.IoCProvider.Resolve<IHighlightPdfModel>();
            model.CredentialLevelFk = annotation.CredentialLevelFk;
            model.EditionFk = annotation.EditionFK;
            model.StartPosition = annotation.StartPositionStr;
            model.EndPosition = annotation.EndPositionStr;
            model.Color = ColorOptions[0];
            // UserContent is cut with SafeSubString(0, 90), while ReferenceContent keeps the whole
            // text.
            model.UserContent = annotation.Content.SafeSubString(0, 90);
            model.ReferenceContent = annotation.Content;
            model.Created = DateTime.Now;

            return model;
        }
        
        [Obsolete]
        public async Task<IList<IHighlightPdfModel>> Create(IList<IAnnotationModel> annotations)
        {
            // Null or empty input returns null rather than an empty list.
            if (annotations == null || annotations.Count == 0)
                return await Task.FromResult<IList<IHighlightPdfModel>>(null);

            List<IHighlightPdfModel> models = new List<IHighlightPdfModel>();
            foreach (var annotation in annotations)
            {
                var model = this.HighlightFrom(annotation);
                if(model != null)
                    models.Add(model);
            }

            // All inserts share one transaction id.
            await repository.InTransaction(transactionId =>
            {
                foreach (var model in models)
                    model.Insert(transactionId);
            });

            // Only converted annotations are returned: three annotations, one of them with empty
            // content, give two models.
            return models;
        }

        public async Task<IList<IHighlightPdfModel>> SetAsSynchronized(IList<IHighlightPdfModel> model)
        {
            await repository.InTransaction(transactionId =>
                {
                    // Each item is cast to ISyncModel, and both of its timestamps get one
                    // DateTime.Now value. Because that value is read per item, items in one batch
                    // may get slightly different times.
                    foreach (var item in model)
                    {
                        ISyncModel sync = item as ISyncModel;
                        sync.LastUpdate = sync.LastSync = DateTime.Now;
                        item.Update(transactionId);
                    }
                });

            return model;
        }

        public async Task<List<IHighlightPdfModel>> Models(bool includeDeleted = false)
        {

            var levels = await authService.ActiveLevels().ConfigureAwait(false);
            var list = new List<int>();
            levels.ForEach(obj => list.Add(obj.Id));
            List<HighlightPdfModel> all = null;
            // Including deleted rows removes only the Deleted filter; the active-level restriction
            // still applies.
            if (includeDeleted)
            {
                all = await repository.Execute<HighlightPdfModel>(ann => list.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
            }
            else
            {
                all = await repository
                .Execute<HighlightPdfModel>(ann => ann.Deleted == false && list.Contains(ann.CredentialLevelFk))
                .ConfigureAwait(false);
            }

            return new List<IHighlightPdfModel>(all);
        }

        public async Task<List<IHighlightPdfModel>> Models(IEditionModel model)
        {
            var levels = await authService.ActiveLevels().ConfigureAwait(false);
            var list = new List<int>();
            levels.ForEach(obj => list.Add(obj.Id));

            // Matches by edition id or uid without the page set and orientation filters used by
            // the page overload.
            List<HighlightPdfModel> all = await repository
                .Execute<HighlightPdfModel>(ann => ann.Deleted == false && (ann.EditionFk == model.Id || ann.ContentUid == model.Uid) && list.Contains(ann.CredentialLevelFk))
                .ConfigureAwait(false);

            return new List<IHighlightPdfModel>(all);
        }

        public async Task<IHighlightPdfModel> Model(int id)
        {
            return await repository.Get<HighlightPdfModel>(id).ConfigureAwait(false);
        }

        public async Task<IHighlightPdfModel> Create(IHighlightPosition startPos, IHighlightPosition endPos)
        {
            // If there is no active level, the highlight falls back to the everyone level.
            var level = await this.authService.ActiveLevel() ?? await this.authService.EveryoneLevel();

            // A position that is not a HighlightPosition is stored as null. Page, orientation and
            // edition fields stay unset until LinkTo fills them.
            var model = new HighlightPdfModel
            {
                StartPosition = (startPos as HighlightPosition)?.ToJson(),
                EndPosition = (endPos as HighlightPosition)?.ToJson(),
                CredentialLevelFk = level.Id,
                Created = DateTime.Now,
            };

            // Returns null when the insert reports failure.
            if (await model.Insert())
                return model;

            return null;
        }

        public async Task<bool> RegisterUpdate(IHighlightPdfModel model)
        {
            // RegisterUpdate marks the change before Update saves it. SyncNow is started but not
            // awaited, so the method returns without waiting for the sync.
            model.RegisterUpdate();
            await model.Update();
            model.SyncNow().ConfigureAwait(false);
            return true;
        }

        public async Task<IHighlightPdfModel> LinkTo(IHighlightPdfModel model, IPageModel page)
        {
            var edition = await page.Edition().ConfigureAwait(false);

            model.PageSet = page.PageSetId;
            model.Orientation = page.Orientation;

            // Setting both EditionFk and ContentUid lets the page and edition queries find this
            // highlight by either identifier.
            model.EditionFk = page.EditionFK;
            model.ContentUid = edition.Uid;
            await RegisterUpdate(model).ConfigureAwait(false);

            return model;
        }

        public async Task RemoveHighLight(IHighlightPdfModel model)
        {
            if (model != null)
            {
                // Soft delete: the row is kept and flagged so the removal reaches the server.
                model.Deleted = true;
                model.RegisterUpdate();
                await model.Update();
                model.SyncNow().ConfigureAwait(false);
            }
        }

        public async Task RemoveHighLight(int annId)
        {
            var model = await repository
                .QueryFirst<HighlightPdfModel>(ann => ann.Id == annId)
                .ConfigureAwait(false);

            // If no row matches and the query yields null, the overload above does nothing.
            await RemoveHighLight(model).ConfigureAwait(false);
        }
    }
}
