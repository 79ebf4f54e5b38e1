/*
 * Converts an offer between its stored model and the JSON shape the web view uses: each scalar
 * property reads and writes straight through to the wrapped IOfferModel, and the content tree
 * lives in a WrapperTreeOffers. Populate goes from model to wrapper, swapping in a stored model
 * and loading its tree, download counts and cached thumbnail. Result goes back, folding the
 * wrapper tree into the model and gathering the interactions of every activity in the tree into
 * one list. A deserialized wrapper writes into the OfferModel its constructor created, so Result
 * rebuilds the tree for it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Learning.Wrapper
{
    /// <summary>
    /// JSON wrapper for an offer; the web view edits it and Result turns it back into a model plus
    /// the collected activity interactions.
    /// </summary>
    public class WrapperOffer
    {
        IOfferModel Model { get; set; }

        /// <summary>
        /// TreeOffers is created here because it has only a getter, so Json.NET fills this existing
        /// instance from "treeOffer" rather than replacing it.
        /// </summary>
        public WrapperOffer()
        {
            Model = new OfferModel();
            Model.IgnoreAutoChildrenLoad = true;
            TreeOffers = new WrapperTreeOffers();
        }

        [JsonProperty(PropertyName = "id")]
        public int Id {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty(PropertyName = "allowFullDownload")]
        public bool AllowFullDownload
        {
            get { return Model.AllowFullDownload; }
            set { Model.AllowFullDownload = value; }
        }

        [JsonProperty(PropertyName = "about")]
        public string About
        {
            get { return Model.About; }
            set { Model.About = value; }
        }

        [JsonProperty(PropertyName = "courseObject")]
        public string CourseObject
        {
            get { return Model.CourseObject; }
            set { Model.CourseObject = value; }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get { return Model.Description; }
            set { Model.Description = value; }
        }

        [JsonProperty(PropertyName = "duration")]
        public int Duration
        {
            get { return Model.Duration; }
            set { Model.Duration = value; }
        }

        [JsonProperty(PropertyName = "levelName")]
        public string LevelName
        {
            get { return Model.LevelName; }
            set { Model.LevelName = value; }
        }

        [JsonProperty(PropertyName = "offerName")]
        public string OfferName
        {
            get { return Model.OfferName; }
            set { Model.OfferName = value; }
        }

        [JsonProperty(PropertyName = "openingText")]
        public string OpeningText
        {
            get { return Model.OpeningText; }
            set { Model.OpeningText = value; }
        }

        [JsonProperty(PropertyName = "position")]
        public int Position
        {
            get { return Model.Position; }
            set { Model.Position = value; }
        }

        [JsonProperty(PropertyName = "programContent")]
        public string ProgramContent
        {
            get { return Model.ProgramContent; }
            set { Model.ProgramContent = value; }
        }

        [JsonProperty(PropertyName = "progress")]
        public double Progress
        {
            get { return Model.Progress; }
            set { Model.Progress = value; }
        }

        [JsonProperty(PropertyName = "rating")]
        public double Rating
        {
            get { return Model.Rating; }
            set { Model.Rating = value; }
        }

        [JsonProperty(PropertyName = "publicAccess")]
        public bool PublicAccess
        {
            get { return Model.PublicAccess; }
            set { Model.PublicAccess = value; }
        }

        [JsonProperty(PropertyName = "thumbnail")]
        public string Thumbnail
        {
            // Reads the HTML-ready thumbnail path but writes the raw URI, so a round trip does not
            // give back the same string.
            get { return Model.ThumbUriForHtml; }
            set { Model.ThumbUri = value; }
        }

        /// <summary>
        /// Get-only, so this value only ever goes out in JSON; incoming JSON cannot change the
        /// model's server response.
        /// </summary>
        [JsonProperty(PropertyName = "serverResponse")]
        public string ServerResponse => Model.ServerResponse;

        /// <summary>
        /// These two counts live only on the wrapper, not on the model, so Result does not carry
        /// them back; Populate fills them from the download status.
        /// </summary>
        [JsonProperty("total_activities")]
        public int TotalActivities { get; set; }

        [JsonProperty("downloaded_activities")]
        public int DownloadedActivities { get; set; }

        [JsonProperty(PropertyName = "treeOffer")]
        public WrapperTreeOffers TreeOffers { get; }

        /// <summary>
        /// Has no initializer, so it stays null unless the JSON has a "contexts" key; Result checks
        /// for that null before merging.
        /// </summary>
        [JsonProperty(PropertyName = "contexts")]
        public List<WrapperContext> Contexts { get; set; }

        string customThumbForHtml;
        string customThumb;

        /// <summary>
        /// JSON null for this field clears the model's restricted content role title and role.
        /// </summary>
        [JsonProperty(PropertyName = "restrictedContentRole")]
        public WrapperRestrictedContentRole RestrictedContentRole {
            get { return _restrictedContentRole; }
            set {
                // The model is updated before the backing field, and Id is never copied to the
                // model.
                Model.RestrictedContentRoleTitle = value?.Title;
                Model.RestrictedContentRole = value?.Role;
                _restrictedContentRole = value; }
        }

        [JsonProperty(PropertyName = "videoUrl")]
        public string VideoUrl
        {
            get { return Model.VideoUrl; }
            set { Model.VideoUrl = value; }
        }

        [JsonProperty(PropertyName = "workload")]
        public int Workload
        {
            get { return Model.Workload; }
            set { Model.Workload = value; }
        }


        /// <summary>
        /// Order matters: the model is populated before its tree is read, and loadChilds = false
        /// keeps the tree's contexts empty.
        /// </summary>
        public async Task Populate(IOfferModel model, bool loadChilds = true)
        {
            // Swapped in first, so every forwarding getter and setter from here on works on the
            // stored model instead of the one the constructor made.
            Model = model;

            await model.Populate();
            // Resolved early but only used in the last step.
            var cacheFileName = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>();

            var tree = await model.OfferTree().ConfigureAwait(false);
            // If the offer has no tree, TreeOffers.Populate returns at once and the wrapper keeps
            // its empty default tree.
            await TreeOffers.Populate((OfferTreeModel)tree, loadChilds).ConfigureAwait(false);
            // Only the two counts are copied from the status, into wrapper-only properties.
            var downloadStatus = await Mvx.IoCProvider.Resolve<ILearningService>().ActivitiesDownloadStatus(model);

            TotalActivities = downloadStatus.TotalActivities;
            DownloadedActivities = downloadStatus.DownloadedActivities;
            // Title and Role are copied back; Id stays at its default in the wrapper.
            RestrictedContentRole = new WrapperRestrictedContentRole()
            {
                Title = Model.RestrictedContentRoleTitle,
                Role = Model.RestrictedContentRole
            };
            // Resolves the cached thumbnail file for the offer model after all other data is
            // loaded.
            await cacheFileName.Resolve(model, true, false).ConfigureAwait(false);
        }

        /// <summary>
        /// One interactions list is handed down through the tree, its contexts and their
        /// activities, so every interaction in the tree ends up in the result.
        /// </summary>
        public async Task<WrapperOfferResult> Result()
        {
            var result = new WrapperOfferResult();
            var interactions = new List<IActivityInteractionModel>();
            ILearningContentService learningContent = Mvx.IoCProvider.Resolve<ILearningContentService>();
            // When Populate has swapped in a model that is not an OfferModel, the tree is not
            // written back and interactions stays empty.
            if (Model is OfferModel)
            {
                // Top-level contexts from JSON are appended to those already in the tree, so a
                // context present in both places appears twice.
                if (Contexts != null)
                    TreeOffers.Contexts.AddRange(Contexts);
                var offerModel = Model as OfferModel;
                // Replaces the offer's tree with the one rebuilt from the wrappers; the old tree
                // object is dropped.
                offerModel.InternalOfferTree = await TreeOffers.Result(interactions);
            }
            // The model is returned as the same instance the wrapper holds, not a copy, so later
            // edits to the wrapper reach it too.
            result.Model = Model;
            result.Interactions = interactions;
            var activities = new List<IActivityModel>();
            // Extracted activities are stamped with the offer's server id; the list itself is not
            // part of the result.
            await learningContent.ExtractModels(new List<IOfferModel>(){Model},null,null, activities);
            // With Model.ServerId 42, each extracted activity gets OfferServerId 42.
            activities.ForEach(a => a.OfferServerId = Model.ServerId);
            return result;
        }

        private WrapperRestrictedContentRole _restrictedContentRole;
    }

    /// <summary>
    /// Pairs the offer model with the interactions that Result collected from its tree.
    /// </summary>
    public class WrapperOfferResult
    {
        public IOfferModel Model { get; set; }

        public List<IActivityInteractionModel> Interactions { get; set; }
    }

    /// <summary>
    /// Only Title and Role reach the offer model through WrapperOffer.RestrictedContentRole.
    /// </summary>
    public class WrapperRestrictedContentRole
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }
    }

}
