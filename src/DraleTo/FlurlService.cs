/*
 * Abstract base that turns IDownloadArgs into a FlurlRequest, runs it, and wraps the outcome with
 * timings in a FlurlResult. DeviceInfo is static, so the most recently constructed instance sets
 * it for all. For InDisk downloads, SaveFileName is split into the folder and file name the
 * request needs.
 */
using System;
using Flurl;
using Flurl.Http;
using Flurl.Http.Content;
using Flurl.Http.Testing;
using CyriLia.Framework.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using Flurl.Http.Configuration;
using System.IO;
using CyriLia.Framework.Utilities;
using PCLStorage;
using CyriLia.Framework.Config;


namespace DraleTo
{
	public abstract class FlurlService : IDownloadResquetService
	{
		static public IDeviceInfo DeviceInfo { get; private set; }

		public string TempFolderPath { get; set; }

		public FlurlService(IDeviceInfo deviceInfo)
		{
			DeviceInfo = deviceInfo;

			if (deviceInfo != null)
			{
				if(deviceInfo.DeviceType == DeviceType.Android)
				{
					// This is a process-wide Flurl setting. Responses outside 100 to 400 raise
					// FlurlHttpException, which FlurlRequest catches while keeping the response.
					FlurlHttp.Configure(settings => settings.AllowedHttpStatusRange = "100-400");
				}

				

				TempFolderPath = deviceInfo.CacheDir;

			}
		}

		public async Task<IDownloadResult> ExecuteRequest(IDownloadArgs args)
		{

			var request = new FlurlRequest
			{
				Url = args.Url,
				Method = args.Method,
				DownloadProgress = args.DownloadProgress,
				TimeOut = args.TimeOut,
				TempFolderPath = TempFolderPath
			};

			request.AddParameters(args.Parameters);

			if (args.Type == DownloadType.InDisk)
			{
				var __fullPath = args.SaveFileName;
				// For "a/b/c.db" with '/' as separator, the file is "c.db" and the folder is
				// "a/b". A trailing separator leaves the file name empty and the path unchanged. A
				// name with no separator gives Substring a length of -1, so it throws before
				// sending.
				var __partialPath = __fullPath.Split(PortablePath.DirectorySeparatorChar);
				var __fileName = __partialPath.LastOrDefault();

				if (string.IsNullOrEmpty(__fileName))
				{
					__fileName = "";
				}
				else
				{
					__fullPath = __fullPath.Substring(0, __fullPath.Length - __fileName.Length - 1);
				}

				request.LocalFileName = __fileName;
				request.LocalFolderPath = __fullPath;
			}

			var resquestStarted = DateTime.Now;
			FlurlResponse response = null;

			try
			{

				response = await request.Execute();




			}
			catch (Exception exc)
			{
				var erro = exc;

			}

			var result = new FlurlResult
			{
				FullPath = args.SaveFileName,
				Request = request,
				Response = response,
				RequestStarted = resquestStarted,
				RequestCompleted = DateTime.Now
			};
			return result;
		}

	}

}
