/*
 * Wraps an HttpResponseMessage for the download framework. The constructor copies the status code
 * and a flat header map at once, while the body text is read only when LoadContent is called.
 * Headers holds one string per name. Last-Modified, Content-Length and ETag are taken from typed
 * properties first, then the other response headers fill the names not yet present.
 */
using CyriLia.Framework;
using CyriLia.Framework.Net;
using Android.Runtime;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Linq;

namespace DraleTo
{
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadResponse))]
	public class FlurlResponse : IDownloadResponse
	{
		public FlurlResponse()
		{
			Headers = new Dictionary<string, string>();
		}

		/// <summary>
		/// Requires a non-null response, because PopulateStatusCode reads response.StatusCode
		/// without checking for null.
		/// </summary>
		public FlurlResponse(HttpResponseMessage response) : this()
		{
			PopulateData(response);
		}

		public void Dispose()
		{
			Headers?.Clear();
		}

		public string Content { get; private set; }

		public string ErrorMessage { get; set; }

		public string ErrorException { get; set; }

		public int ContentLength { get; set; }

		public DateTime LastModified { get; private set; }

		public HttpStatusCode StatusCode { get; set; }

		public async Task LoadContent(HttpResponseMessage response)
		{
			// A missing content leaves Content null, and a failed read sets it to an empty string.
			if (response?.Content == null) return;
			
				try
				{
					var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					Content = content;
				}
				catch (Exception)
				{
					Content = "";
				}			
		}

		public bool IsUpToDate(DateTime date)
		{
			// True only if LastModified is strictly later than date. Without a Last-Modified
			// header, LastModified keeps DateTime.MinValue, so the result is false.
			return LastModified > date;
		}

		public string DebuggableResource { get; private set; }

		public IDictionary<string, string> Headers { get; }

		#region Métodos Privados

		private void PopulateData(HttpResponseMessage response)
		{
			PopulateHeaders(response);
			PopulateStatusCode(response);
		}

		private void PopulateHeaders(HttpResponseMessage response)
		{
			if (response == null || response.Content == null || response.Content.Headers == null) return;

			if (response.Content.Headers.LastModified.HasValue)
			{
				// Only the date part is kept; a time of 14:30 becomes midnight of that day.
				LastModified = response.Content.Headers.LastModified.Value.Date;
				Headers.Add("Last-Modified", response.Content.Headers.LastModified.Value.ToUniversalTime().ToString());
			}

			if (response.Content.Headers.ContentLength.HasValue)
			{
				// Lengths above int.MaxValue make Convert.ToInt32 throw OverflowException.
				ContentLength = Convert.ToInt32(response.Content.Headers.ContentLength.Value);
				Headers.Add("Content-Length", response.Content.Headers.ContentLength.Value.ToString());
			}

			if (!string.IsNullOrEmpty(response?.Headers?.ETag?.Tag))
			{
				var eTag = response.Headers.ETag.Tag;
				Headers.Add("ETag", eTag);
			}

			// Only response headers are enumerated here, so content headers other than the two
			// above are not copied.
			foreach (var header in response.Headers)
			{
				var key = header.Key;
				if (!Headers.ContainsKey(key))
				{
					//Apenas 1 header por chave
					Headers.Add(key, header.Value.FirstOrDefault()?.ToString());
				}
			}
		}

		private void PopulateStatusCode(HttpResponseMessage response)
		{
			StatusCode = response.StatusCode;
		}

		#endregion
	}

}
