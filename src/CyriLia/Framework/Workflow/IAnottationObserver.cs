/*
 * GetAnnotations returns void; the interface's only output is the AnnotationPage action, which
 * takes a list.
 */
namespace CyriLia.Framework.Workflow
{
    using System;
    using System.Collections.Generic;
    using CyriLia.Framework.Model;

    public interface IAnottationObserver : IDisposable
    {
        Action<List<IAnnotationModel>> AnnotationPage {get;set;}

        void GetAnnotations();

    }
}
