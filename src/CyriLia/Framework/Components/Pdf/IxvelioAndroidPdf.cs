/*
 * Android PDF view that hands every PDF operation and the annotation and highlight callbacks to an
 * IxvelioAndroidPdfMaker built around this view. The view keeps no PDF state of its own. Disposal
 * disposes and drops the maker; after that the null-checked members do nothing or return null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Pdf
{
  [InstanceIoC(SpecificType = typeof(ICorePDF))]
  public class IxvelioAndroidPdf : IxvelioAndroidView, ICorePDF
  {
    private Pdf.ICorePdfMaker pdfMaker;
    /// <summary>
    /// Stored on the maker only; this accessor needs the maker, so it works only before disposal.
    /// </summary>
    public Func<IAnnotationModel, Task<IAnnotationModel>> NewAnnotation
    {
      get
      {
        return pdfMaker.NewAnnotation;
      }
      set
      {
        pdfMaker.NewAnnotation = value;
      }
    }

    public Func<IHighlightPdfModel,
              Task<IHighlightPdfModel>> NewHighlight
    {
      get
      {
        return pdfMaker.NewHighlight;
      }
      set
      {
        pdfMaker.NewHighlight = value;
      }
    }
    public Task<ICoreSize> Size()
    {
      return pdfMaker?.Size();
    }

    public IxvelioAndroidPdf() 
      : base()
    {
      pdfMaker = new Pdf.IxvelioAndroidPdfMaker(this);
    }

    /// <summary>
    /// The maker is disposed and dropped before the base view is disposed.
    /// </summary>
    public override void Dispose(bool disposing)
    {
      pdfMaker?.Dispose();
      pdfMaker = null;
      base.Dispose(disposing);
    }

    public bool AcceptNewSelection()
    {
      return pdfMaker?.AcceptNewSelection() ?? false;
    }

    public void InitSelection(ICorePoint point)
    {
      pdfMaker?.InitSelection(point);
    }

#region Pdf functions
    /// <summary>
    /// Calls the maker without a null check, so the view must not be disposed yet.
    /// </summary>
    public async Task Load(string uri)
    {
      await pdfMaker.Load(uri);
    }

    public async Task Load(Pdf.ICorePdfService service, int page)
    {
      await pdfMaker.Load(service, page);
    }

    public void LoadFail()
    {
      pdfMaker?.LoadFail();
    }

    public void Unload()
    {
      pdfMaker?.Unload();
    }

    public void RenderArea(ICoreRect focusRect)
    {
      pdfMaker?.RenderArea(focusRect);
    }

    /// <summary>
    /// Does nothing unless the maker is a CorePdfMaker.
    /// </summary>
    public void SafeDispose(IDisposable instance)
    {
      (pdfMaker as Pdf.CorePdfMaker)?.SafeDispose(instance);
    }

    /// <summary>
    /// After disposal this returns a null task rather than a completed one.
    /// </summary>
    public Task<bool> Load(IAnnotationModel model)
    {
      return pdfMaker?.Load(model);
    }

    public void Edit(IAnnotationModel model)
    {
      pdfMaker?.Edit(model);
    }

    public Task<bool> Load(IHighlightPdfModel model)
    {
      return pdfMaker?.Load(model);
    }

    public Task<bool> Load(List<IHighlightPdfModel> models)
    {
      return pdfMaker?.Load(models);
    }

    public void Edit(IHighlightPdfModel model)
    {
      pdfMaker?.Edit(model);
    }
    #endregion
  }
}
