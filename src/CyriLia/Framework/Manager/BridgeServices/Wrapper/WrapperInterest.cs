/*
 * Turns an interest into a list of category trees: the interests service supplies the interest's
 * categories, and each one is wrapped with WrapperCategory.Process, which recurses into its
 * subcategories.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Interests;
using CyriLia.Framework.Model;
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperInterest
    {
        public async Task<List<WrapperCategory>> Process(IInterestModel interestModel)
        {
            // A null interest yields an empty list rather than null, so callers can always iterate
            // the result.
            if (interestModel == null)
            {
                return new List<WrapperCategory>();
            }

            var interestService = Mvx.IoCProvider.Resolve<IInterestsService>();
            List<WrapperCategory> wrappedCategories = new List<WrapperCategory>();
            // ConfigureAwait(false) lets the wrapping loop below continue off the caller's
            // synchronization context.
            var categories = await interestService.GetCategoriesFromInterest(interestModel).ConfigureAwait(false);
            foreach (ICategoryModel category in categories)
            {
                WrapperCategory wrappedCategory = new WrapperCategory();
                await wrappedCategory.Process(category);
                wrappedCategories.Add(wrappedCategory);
            }

            return wrappedCategories;
        }
    }
}
