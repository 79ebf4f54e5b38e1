/*
 * Describes a node in a context tree under an offer tree, with fields for parent, credential level
 * and ordering. It owns activities and sub-contexts, and each can be read, added and removed
 * singly or as lists. Populate is an async step that takes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
namespace CyriLia.Framework.Model
{
    public interface IContextModel : IModel
    {
        int ServerId { get; set; }
        int OfferTreeFk { get; set; }
        int ParentContextFk { get; set; }
        int CredentialLevelFk { get; set; }
        bool Offered { get; set; }
        int Position { get; set; }
        string Title { get; set; }
        int TrailType { get; set; }
        /// <summary>
        /// UpdatedAt is a float, whereas CreatedAt is a DateTime.
        /// </summary>
        float UpdatedAt { get; set; }
        DateTime CreatedAt { get; set; }
        string Description { get; set; }

        Task<List<IActivityModel>> Activities();
        Task AddActivity(IActivityModel model);
        Task AddActivity(List<IActivityModel> models);
        Task RemoveActivity(IActivityModel model);
        Task RemoveActivity(List<IActivityModel> models);

        Task<List<IContextModel>> SubContexts();
        Task AddSubContext(IContextModel model);
        Task AddSubContext(List<IContextModel> models);
        Task RemoveSubContext(IContextModel model);
        Task RemoveSubContext(List<IContextModel> models);

        Task Populate();
    }
}
