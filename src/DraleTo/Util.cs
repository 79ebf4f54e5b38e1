/*
 * Maps the framework's DownloadMethod values to HttpMethod objects.
 */
using System;

namespace DraleTo
{
	public class Util
	{
		public static System.Net.Http.HttpMethod Convert(CyriLia.Framework.Net.DownloadMethod method)
		{
			switch (method)
			{
				case CyriLia.Framework.Net.DownloadMethod.DELETE:
					return System.Net.Http.HttpMethod.Delete;
				case CyriLia.Framework.Net.DownloadMethod.GET:
					return System.Net.Http.HttpMethod.Get;
				case CyriLia.Framework.Net.DownloadMethod.HEAD:
					return System.Net.Http.HttpMethod.Head;
				case CyriLia.Framework.Net.DownloadMethod.POST:
					return System.Net.Http.HttpMethod.Post;
				case CyriLia.Framework.Net.DownloadMethod.PUT:
					return System.Net.Http.HttpMethod.Put;
				// POSTJSON, PATCHJSON and any other unlisted value map to Post.
				default:
					return System.Net.Http.HttpMethod.Post;
			}
		}
	}
}
