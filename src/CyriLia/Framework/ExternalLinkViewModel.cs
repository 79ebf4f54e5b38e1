/*
 * View model for showing a URL passed in through ExternalLinkViewArguments. PageBasedWidth and
 * PageWidth let the view decide whether a local HTML page should take the width of the content
 * viewer's first active page. That happens only for non-http URLs whose file has no viewport meta
 * tag. HasTagViewport reads the file through the registered IRDPFileSystem to make that check.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.IO;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels.Arguments;
using System.Linq;
using System.IO;

namespace CyriLia.Framework
{
    public class ExternalLinkViewModel : IxvelioViewModel<ExternalLinkViewArguments>
    {

        private readonly IGlobalInstances globalInstances;

        public string Url { get; set; }

        public ExternalLinkViewModel(IGlobalInstances globalInstances)
        {
	        this.globalInstances = globalInstances;
        }

        public override Task Initialize()
        {
	        Url = Argument.Url;
	        return base.Initialize();
        }

        public async Task<bool> PageBasedWidth()
        {
            // Remote pages keep their own width. The prefix test is case-sensitive and also
            // matches https.
            if (Url.StartsWith("http", StringComparison.CurrentCulture))
            {
	            return false;
            }
	
	        if (await HasTagViewport())
	        {
		        return false;
	        }	

	        // True only when a viewer is returned and it has at least one active page; a null
	        // anywhere along the chain gives false.
	        return globalInstances.Get<IIxvelioContentViewer>()?.ActivePages?.FirstOrDefault() != null;
        }

        public Task<int?> PageWidth()
        {
	        // The explicit cast requires the first active page to be an IPageRenderView. The width
	        // is null when there is no viewer or no page.
	        var page = (Components.Page.IPageRenderView)globalInstances.Get<IIxvelioContentViewer>()?.ActivePages?.FirstOrDefault();
	        return Task.FromResult(page?.PageRect.Width);

        }

        async Task<bool> HasTagViewport()
        {
	        if (string.IsNullOrEmpty(Url))
	        {
		        return false;
	        }

	        var url = Url.Replace("file://", "");
	        bool response = false;
	
	        if (url.Contains("#"))
	        {
		        url = url.Substring(0, url.IndexOf("#", StringComparison.CurrentCulture));
	        }
	
	        if (url.EndsWith("/", StringComparison.CurrentCulture))
	        {
		        url =  url.Substring(0, url.Length -1);
	        }
	
	        try
	        {
		        using (var htmlStream = await Mvx.IoCProvider.Resolve<IRDPFileSystem>().File.OpenRead(url))
		        using (StreamReader streamReader = new StreamReader(htmlStream))
		        {
			        var html = await streamReader.ReadToEndAsync();

			        // Finds the attribute only when written as name="viewport", name ="viewport"
			        // or name = "viewport", in exact case. Other spacings and single quotes are
			        // not found.
			        response = !(html.IndexOf("name=\"viewport\"", StringComparison.Ordinal) == -1);

			        if (!response)
			        {
				        response = !(html.IndexOf("name =\"viewport\"", StringComparison.Ordinal) == -1);
			        }

			        if (!response)
			        {
				        response = !(html.IndexOf("name = \"viewport\"", StringComparison.Ordinal) == -1);
			        }
		        }
	        }
	        catch (Exception)
	        {
		        // A missing or unreadable file counts as having no viewport tag.
		        response = false;
	        }
	
	        return response;
        }

        public void Close()
        {
	        Close(this);
        }

    }
}
