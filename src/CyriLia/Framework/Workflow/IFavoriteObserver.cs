/*
 * Favorite pages come through the FavoritePage action. AddFavorite takes a string page id and
 * yields a bool, while RemoveFavorite takes an int id and returns nothing.
 */
namespace CyriLia.Framework.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriLia.Framework.Model;

    public interface IFavoriteObserver
    {
        Action<List<IPageModel>> FavoritePage {get;set;}

        Task GetFavoritesPages();

        Task<bool> AddFavorite(string pageId);

        void RemoveFavorite(int pageId);

    }
}
