/*
 * Stores and retrieves two kinds of page annotations through the repository: point-to-point text
 * annotations, and rich annotations, which are one per page set, orientation and credential level.
 * Read queries first collect the ids of the user's active credential levels from the auth service,
 * then keep only records whose CredentialLevelFk is in that set. Writes go through each model's
 * own Insert, Update or Delete. Sync helpers find one record changed since its last sync and stamp
 * it once the server accepts it. The class also holds two linked flags for rich-annotation
 * visibility and edit mode, and reports changes to them through callbacks.
 */
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Annotation
{
    /// <summary>
    /// Besides queries, the instance keeps the rich-annotation visibility and edit-mode flags in
    /// fields, so callers see the same flags only while they share this instance.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(IAnnotationService))]
    public class AnnotationService : IAnnotationService
    {
        readonly IRepository repository;
        readonly IAuthService authService;

        public AnnotationService(
            IRepository repository,
            IAuthService authService)
        {
            this.repository = repository;
            this.authService = authService;
        }

        #region [ SVG ]

        /// <summary>
        /// A null page gives an empty list. The page's token is matched against PageSetId, together
        /// with the edition and the caller's credential levels.
        /// </summary>
        public async Task<List<IAnnotationModel>> Annotations(IPageModel model)
        {
            if (model == null)
                return new List<IAnnotationModel>();

            // If ActiveLevels returns null, the id list stays empty and the Contains test rejects
            // every row, so the result is empty rather than unfiltered.
            var list = new List<int>();
            (await authService.ActiveLevels())?.ForEach(obj => list.Add(obj.Id));

            var pageToken = await model.PageToken();
            var annotations = await repository
                .Execute<AnnotationModel>(ann => !ann.Deleted 
                                              && ann.EditionFK == model.EditionFK
                                              && ann.PageSetId == pageToken
                                              && list.Contains(ann.CredentialLevelFk))
                .ConfigureAwait(false);
            return new List<IAnnotationModel>(annotations);
        }

        /// <summary>
        /// Picks one annotation whose last edit is newer than its last sync, or that has never been
        /// synced (LastSync at or below DateTime.MinValue). It loads every row, deleted ones
        /// included, so a soft delete is also pushed. The result is null when nothing is pending.
        /// </summary>
        public async Task<IAnnotationModel> AnnotationPendingSync()
        {
            var list = await repository.GetAll<AnnotationModel>().ConfigureAwait(false);

            return list.Find(
                annotation =>
                    annotation.LastUpdate > annotation.LastSync || annotation.LastSync <= DateTime.MinValue);
        }

        public async Task<bool> SetAsSynchronized(IAnnotationModel annotation)
        {
            if (annotation == null)
                return false;

            // RegisterSync is called before Update so the stored row carries the sync stamp.
            // SyncNow runs only when the update succeeded, so a failed write leaves the record
            // pending.
            annotation.RegisterSync();
            var updated = await annotation.Update();

            if (updated)
                annotation.SyncNow();

            return updated;
        }

        /// <summary>
        /// With includeDeleted true, soft-deleted rows are returned as well. Both branches still
        /// filter by the caller's credential levels.
        /// </summary>
        public async Task<List<IAnnotationModel>> Annotations(bool includeDeleted = false)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false))?.ForEach(obj => list.Add(obj.Id));

            List<AnnotationModel> annotations;
            if (includeDeleted)
            {
                annotations = await repository
                    .Execute<AnnotationModel>(ann => list.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
            }
            else
            {
                annotations = await repository
                    .Execute<AnnotationModel>(ann => !ann.Deleted && list.Contains(ann.CredentialLevelFk))
                    .ConfigureAwait(false);
            }

            return new List<IAnnotationModel>(annotations);
        }

        /// <summary>
        /// Matches on the edition's Id against EditionFK and excludes soft-deleted rows.
        /// </summary>
        public async Task<List<IAnnotationModel>> Annotations(IEditionModel model)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false))?.ForEach(obj => list.Add(obj.Id));

            var annotations = await repository
                .Execute<AnnotationModel>(ann => !ann.Deleted && ann.EditionFK == model.Id
                                                              && list.Contains(ann.CredentialLevelFk))
                .ConfigureAwait(false);
            return new List<IAnnotationModel>(annotations);
        }

        public async Task<IAnnotationModel> Annotation(int id)
        {
            return await repository.Get<AnnotationModel>(id).ConfigureAwait(false);
        }

        public async Task<IAnnotationModel> CreateAnnotation(ICorePoint startPos, ICorePoint endPos, IPageModel page, string text)
        {
            // Falls back to the shared everyone level when no level is active. The new annotation
            // belongs to whichever level is picked here.
            var level = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var id = 0;
            try
            {
                // If UserId cannot be converted to an int, the exception is reported as an
                // internal-fault system message. Creation then continues with AuthorId left at 0.
                id = Convert.ToInt32(level.UserId);
            }
            catch (Exception e)
            {
                var msg = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                msg.Type = SystemMessageType.InternalFault;
                msg.Data = e;
                msg.Send();
            }
            var model = new AnnotationModel
            {
                Content = text,
                StartPosition = startPos,
                EndPosition = endPos,
                CredentialLevelFk = level.Id,
                AuthorId = id,
                PageSetId = await page.PageToken(),
                EditionFK = page.EditionFK,
                ThumbUri = page.ThumbUri,
                Created = DateTime.Now
            };

            // The user-interaction message is sent only after a successful insert. A failed insert
            // returns null and sends nothing.
            var op = await model.Insert();
            if (op)
            {
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.AnnotationGenerated, model).Send();
                return model;
            }
            return null;
        }

        public async Task RemoveAnnotation(IAnnotationModel ann)
        {
            if (ann == null)
                return;
            await RemoveAnnotation(ann.Id);
        }

        /// <summary>
        /// Soft delete: the row is kept with Deleted set, so the change can still be synced. An
        /// unknown id returns silently.
        /// </summary>
        public async Task RemoveAnnotation(int annId)
        {
            var annotation = await repository
                .QueryFirst<AnnotationModel>(ann => ann.Id == annId).ConfigureAwait(false);
            if (annotation == null)
                return;
            
            annotation.Deleted = true;
            // RegisterUpdate and SyncNow both run before Update, so the stored row carries both
            // stamps. The removal message is sent only if the update succeeds.
            annotation.RegisterUpdate();
            annotation.SyncNow();
            
            if (await annotation.Update())
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.AnnotationRemoved, annotation).Send();
        }

        #endregion

        #region [ Rich ]

        /// <summary>
        /// Setting this to false also turns edit mode off. The equality check at the top stops the
        /// two setters from calling each other forever.
        /// </summary>
        bool richAnnotationVisible;
        public bool RichAnnotationVisible
        {
            get { return richAnnotationVisible; }
            set
            {
                if (richAnnotationVisible == value)
                    return;
                richAnnotationVisible = value;
                // The callback reads the property after the field is assigned, so it always
                // receives the new value.
                RichAnnotationVisibleUpdate?.Invoke(RichAnnotationVisible);
                if (!richAnnotationVisible)
                    RichAnnotationEditMode = false;
            }
        }

        public Action<bool> RichAnnotationVisibleUpdate { get; set; }

        bool richAnnotationEditMode;

        /// <summary>
        /// Turning edit mode on also makes annotations visible. For example, when both flags are
        /// false and this is set to true, both callbacks fire once with true. Setting Visible back
        /// to false then fires both with false.
        /// </summary>
        public bool RichAnnotationEditMode
        {
            get { return richAnnotationEditMode; }
            set
            {
                if (richAnnotationEditMode == value)
                    return;
                richAnnotationEditMode = value;
                RichAnnotationEditModeUpdate?.Invoke(RichAnnotationEditMode);

                if (richAnnotationEditMode)
                    RichAnnotationVisible = true;
            }
        }

        public Action<bool> RichAnnotationEditModeUpdate { get; set; }

        /// <summary>
        /// Unlike RemoveAnnotation, this calls the model's Delete instead of setting a Deleted
        /// flag.
        /// </summary>
        public async Task RemoveRichAnnotation(int id)
        {
            var annotation = await repository
                .QueryFirst<RichAnnotationModel>(ann => ann.Id == id).ConfigureAwait(false);
            
            if (annotation == null)
                return;

            await annotation.Delete().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the single rich annotation for this page set, orientation and credential level,
        /// creating one if needed. A row from the same edition is found either by EditionFK or by a
        /// matching content Uid.
        /// </summary>
        public async Task<IRichAnnotationModel> AddRichAnnotation(IPageModel model)
        {
            if (model == null)
                return null;

            var editionUid = (await model.Edition())?.Uid;
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var annModel = await repository.QueryFirst<RichAnnotationModel>(m =>
                m.PageSetId == model.PageSetId &&
                m.Orientation == model.Orientation &&
                (m.EditionFK == model.EditionFK || (editionUid != null && m.ContentUid == editionUid)) &&
                m.CredentialLevelFk == activeLevel.Id);

            // A soft-deleted match is brought back with its SVG and text content cleared, rather
            // than creating a second row for the same slot. The result of this Update is not
            // checked, and the row is returned either way.
            if (annModel?.Deleted == true)
            {
                annModel.SvgContent = "";
                annModel.Content = "";
                annModel.Deleted = false;
                annModel.RegisterUpdate();
                await annModel.Update();
            }

            if (annModel != null)
                return annModel;

            // A new record stores the page's EditionFK and starts visible. It is returned only if
            // the insert succeeds; otherwise the method returns null.
            annModel = new RichAnnotationModel
            {
                EditionFK = model.EditionFK,
                PageSetId = model.PageSetId,
                Orientation = model.Orientation,
                CredentialLevelFk = activeLevel.Id,
                Visible = true
            };

            if (! await annModel.Insert())
                return null;

            return annModel;
        }


        public async Task<List<IRichAnnotationModel>> RichAnnotations(IPageModel model)
        {
            if (model == null)
                return new List<IRichAnnotationModel>();

            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false))?.ForEach(obj => list.Add(obj.Id));
            var pageToken = await model.PageToken().ConfigureAwait(false);
            var editionUid = (await model.Edition().ConfigureAwait(false))?.Uid;
            // Orientation is compared through int casts on both sides. An edition matches by
            // EditionFK, or by content Uid when the edition has one.
            var annotations = await repository.Execute<RichAnnotationModel>(ann =>
                !ann.Deleted && (ann.EditionFK == model.EditionFK || editionUid != null && ann.ContentUid == editionUid) &&
                ann.PageSetId == model.PageSetId &&
                (int)ann.Orientation == (int)model.Orientation && list.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
            return new List<IRichAnnotationModel>(annotations);
        }

        public async Task<IRichAnnotationModel> RichAnnotationPendingSync()
        {
            var list = await repository.GetAll<RichAnnotationModel>().ConfigureAwait(false);
            // Same pending rule as the SVG variant, but rows still in edit mode are skipped, so a
            // rich annotation is not picked for sync while it is being edited.
            return list.Find(a => (a.LastUpdate > a.LastSync || a.LastSync <= DateTime.MinValue) && !a.EditMode);
        }

        /// <summary>
        /// includeDeleted works as in Annotations(bool): credential-level filtering applies either
        /// way.
        /// </summary>
        public async Task<List<IRichAnnotationModel>> RichAnnotations(bool includeDeleted = false)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false))?.ForEach(obj => list.Add(obj.Id));

            List<RichAnnotationModel> annotations;
            if (includeDeleted)
            {
                annotations = await repository
                    .Execute<RichAnnotationModel>(ann => list.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
            }
            else
            {
                annotations = await repository.Execute<RichAnnotationModel>(ann => !ann.Deleted && list.Contains(ann.CredentialLevelFk))
                    .ConfigureAwait(false);
            }

            return new List<IRichAnnotationModel>(annotations);
        }

        public async Task<List<IRichAnnotationModel>> RichAnnotations(IEditionModel model)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false))?.ForEach(obj => list.Add(obj.Id));

            // An edition matches by Id or by its Uid against ContentUid. The Uid test applies only
            // when the edition has a Uid.
            var annotations = await repository.Execute<RichAnnotationModel>(ann => !ann.Deleted && (ann.EditionFK == model.Id || model.Uid != null && ann.ContentUid == model.Uid) && list.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
            return new List<IRichAnnotationModel>(annotations);
        }

        public async Task<IRichAnnotationModel> RichAnnotation(int id)
        {
            return await repository.Get<RichAnnotationModel>(id).ConfigureAwait(false);
        }

        public async Task<bool> SetAsSynchronized(IRichAnnotationModel model)
        {
            if (model == null)
                return false;

            // RegisterSync runs before Update, and SyncNow runs only after the update succeeds. It
            // returns whether the update succeeded.
            model.RegisterSync();
            var updated = await model.Update().ConfigureAwait(false);

            if (updated)
                model.SyncNow();

            return updated;
        }

        #endregion
    }
}
