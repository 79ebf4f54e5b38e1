/*
 * Bundles a request, its response, the save path and the start and end times, and judges success
 * from the response's status code.
 */
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Net;
using System;

namespace DraleTo
{
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadResult))]
	public class FlurlResult : IDownloadResult
	{		

		public IDownloadRequest Request { get; set; }

		public IDownloadResponse Response { get; set; }

		public string FullPath { get; set; }

		public bool ResponseSuccess
		{
			get
			{
				if (this.Response == null) return false;
				// Statuses from 200 to 399 count as success, so 304 is true while 1xx, 4xx, 5xx
				// and a null Response are false.
				if (Response.StatusCode >= System.Net.HttpStatusCode.OK && Response.StatusCode < (System.Net.HttpStatusCode)400)
				{
					return true;
				}

				return false;
			}
		}

		public DateTime RequestStarted { get; set; }

		public DateTime RequestCompleted { get; set; }

		public void Dispose()
		{
			Request?.Dispose();
			Request = null;

			Response?.Dispose();
			Response = null;
		}
	}

}
