/*
 * Three settable actions, each taking a category list for public, private and store categories;
 * the interface is disposable and has no methods.
 */
namespace CyriLia.Framework.Workflow
{
    using System;
    using System.Collections.Generic;
    using CyriLia.Framework.Model;

    public interface ICategoryWorkflow : IDisposable
    {
        Action<List<ICategoryModel>> CategoryPublic { get; set; }
        Action<List<ICategoryModel>> CategoryPrivate { get; set; }
        Action<List<ICategoryModel>> CategoryStore { get; set; }
    }
}
