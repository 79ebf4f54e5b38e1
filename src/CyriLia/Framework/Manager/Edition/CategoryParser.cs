/*
 * Converts a JSON array of categories, each of which may hold nested subcategories, into
 * ICategoryModel trees. ParseCategories runs the conversion on the thread pool through Convert.
 * Convert deserialises the text into WrapperLibraryCategory objects and asks each one for its
 * model through Result, which recurses into its subcategories. The Position value from the JSON is
 * kept, and ServerOrder is assigned from 1 at each level in array order. Any failure is reported
 * as a ParseError system message and gives null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Log;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using MvvmCross;

namespace CyriLia.Framework.Manager.Edition
{
    [LazySingletonIoC]
    public class CategoryParser : ICategoryParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CategoryParser));

        public async Task<List<ICategoryModel>> ParseCategories(string json)
        {
            // Any exception, including one from malformed JSON, is caught below, so callers
            // receive null rather than an exception and must check for it.
            List<ICategoryModel> result = null;
            try
            {
                result = await Convert(json);
            }
            catch (Exception ex)
            {
                IRDPSystemMessage message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.ParseError;
                message.Data = ex;
                message.Send();
            }

            return result;
        }

        private Task<List<ICategoryModel>> Convert(string json)
        {
            return Task.Run(async () =>
            {
                var result = new List<ICategoryModel>();

                var wrapper = JsonConvert.DeserializeObject<List<WrapperLibraryCategory>>(json);

                int order = 1;

                // Categories are awaited one at a time so that ServerOrder follows array order:
                // the first entry gets 1, the second gets 2.
                foreach (var wrapperCategory in wrapper)
                {
                    var model = await wrapperCategory.Result();
                    model.ServerOrder = order;

                    result.Add(model);
                    order++;
                }

                return result;
            });
        }
    }

    class WrapperLibraryCategory
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parent_id")]
        public int ParentId { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so it binds by property name, which
        /// Json.NET matches case-insensitively; a "subcategories" key therefore fills it.
        /// </summary>
        public List<WrapperLibraryCategory> Subcategories { get; set; }

        /// <summary>
        /// Process this wrapper object and subclass instances so that we can return a serialized object with server category IDs
        /// </summary>
        public async Task<ICategoryModel> Result()
        {
            var model = new CategoryModel
            {
                Id = Id,
                Name = Name,
                ParentFK = ParentId,
                Position = Position,
                Slug = Slug,
                IgnoreAutoChildrenLoad = true
            };

            // A missing subcategories key leaves the list null. Substituting an empty list makes
            // the model a leaf instead of failing in the loop.
            var subcategories = Subcategories ?? new List<WrapperLibraryCategory>();

            int order = 1;
            foreach (var wrapper in subcategories)
            {
                var category = await wrapper.Result();
                category.ServerOrder = order;
                order++;

                await model.AddSubCategory(category);

            }

            return model;
        }
    }
}
