/*
 * Builds a JSON-ready tree of categories by copying a category model's fields and recursively
 * wrapping every subcategory the model reports. Each level awaits the model's subcategory lookup
 * before descending.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using System;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperCategory
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parent_id")]
        public int ParentFk { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("subcategories")]
        public List<WrapperCategory> Subcategories
        {
            get; set;
        }

        /// <summary>
        /// A null model returns at once and leaves all properties untouched, so Subcategories stays
        /// null on a fresh instance. Subcategories is recreated on each call, so a repeat call does
        /// not accumulate children. Children are wrapped one after another in the order returned,
        /// and recursion goes as deep as the category tree.
        /// </summary>
        public async Task Process(ICategoryModel model)
        {
            if (null == model)
            {
                return;
            }

            this.Id = model.Id;
            this.Name = model.Name;
            this.ParentFk = model.ParentFK;
            this.Slug = model.Slug;
            this.Position = model.Position;
            this.Subcategories = new List<WrapperCategory>();
            List<ICategoryModel> subCategories = await model.SubCategories();
            foreach (ICategoryModel subModel in subCategories)
            {
                WrapperCategory wSub = new WrapperCategory();
                await wSub.Process(subModel);
                this.Subcategories.Add(wSub);
            }
        }
    }
}
