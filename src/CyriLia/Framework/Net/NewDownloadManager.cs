/*
 * Runs HTTP downloads with a configurable limit on how many run at once, merges concurrent
 * requests that share a token, and keeps disk downloads in a cache file. Request takes a slot and
 * calls InternalRequest, which moves query parameters into the args, runs PrepareRequest and
 * registers the request under an MD5 token of the normalized URL and parameters. Only the first
 * request with a given token downloads; the others return, and the group item's NotifyResult later
 * hands over the result. Disk downloads go to a ".downloading" name that is renamed on success,
 * and an older cache copy can be backed up and restored if the new download fails. Progress
 * reports feed a shared slow-connection check that can show an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Log;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Net
{
	[LazySingletonIoC(SpecificType = typeof(IDownloadManager))]
	public class NewDownloadManager : IDownloadManager
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NewDownloadManager));
		
		/// <summary>
		/// Static, so it is shared by every instance; it only turns on the debug log lines.
		/// </summary>
		public static bool DebugMode = false;

		/// <summary>
		/// Runs once per executed download, after the group is notified, and may receive null when
		/// ExecuteRequest returned null; merged duplicates and early BadRequest exits do not
		/// trigger it.
		/// </summary>
		public Action<IDownloadResult> RequestCompleted { get; set; }
		/// <summary>
		/// Awaited before grouping, so any change it makes to Url or Parameters also changes the
		/// token and the cache file name.
		/// </summary>
		public Func<IDownloadArgs, Task<IDownloadArgs>> PrepareRequest { get; set; }

		private SemaphoreSlim semaphoreAllRequests;
		/// <summary>
		/// Allows five disk downloads at once; a slot is held across the backup, the cache check,
		/// the download and the restore.
		/// </summary>
		private SemaphoreSlim semaphoreLimitDiskDownload = null;
		/// <summary>
		/// Count-1 semaphores act as async locks around the matching download set.
		/// </summary>
		private SemaphoreSlim semaphoreDisk;
		private SemaphoreSlim semaphoreMemory;

		/// <summary>
		/// Entries live from GroupRequest until RemoveGroupRequest and are matched by token, not by
		/// reference.
		/// </summary>
		private HashSet<DownloadItem> downloadsDisk;
		private HashSet<DownloadItem> downloadsMemory;

		private IRDPFileSystem fileSystem;
		private CacheFileNameBuilder cacheBuilder;
		private IConfigManager configManager;

		/// <summary>
		/// Stays false until Setup has read the config.
		/// </summary>
		private bool lowDownloadAlertEnabled;
		private int lastLimit;

		public NewDownloadManager(IRDPFileSystem fileSystem, CacheFileNameBuilder cacheBuilder, IConfigManager configManager)
		{
			this.fileSystem = fileSystem;
			this.cacheBuilder = cacheBuilder;
			this.configManager = configManager;
			this.semaphoreDisk = new SemaphoreSlim(1);
			this.semaphoreMemory = new SemaphoreSlim(1);
			this.semaphoreLimitDiskDownload = new SemaphoreSlim(5);
			this.downloadsDisk = new HashSet<DownloadItem>();
			this.downloadsMemory = new HashSet<DownloadItem>();
			// Setup is async void and is not awaited, so the constructor returns before the alert
			// setting is loaded.
			this.Setup();
		}

		private async void Setup()
		{
			var value = await this.configManager.GetConfig(ConfigType.LowDownloadAlertEnabled);
			if (value != null)
			{
				this.lowDownloadAlertEnabled = value.ValueAsBool;
			}
		}

		/// <summary>
		/// Returns without any callback when the service model or its Url is null; otherwise each
		/// parameter value is awaited in order before Request is called.
		/// </summary>
		public async void RequestService(IDownloadArgs args)
		{
			string url = null;
			
			if (args.UrlServiceModel == null || (url = (await args.UrlServiceModel.Url())) == null)
			{
				return;
			}
			
			List<IUrlParameterModel> parameters = await  args.UrlServiceModel.Parameters();
			var method = args.UrlServiceModel.HttpMethod;
			
			foreach (var parameter in parameters)
			{
				string value = await parameter.GetValue();
				args.AddParameter(parameter.Key, value, parameter.Type);
			}

			args.Url = url;
			args.Method = method;
			Request(args);
		}

		/// <summary>
		/// Request a url, store cache, follow same order to resend a file for request
		/// </summary>
		/// <param name="args">Arguments to get file</param>
		public async void Request(IDownloadArgs args)
		{
			// Invalid args get a 500 result through the callback before any slot is taken.
			if (!UriUtilitie.IsValid(args))
			{
				this.SendError(args);
				return;
			}

			// A limit of 0 or less still yields a semaphore of 1 below, so requests are never
			// blocked forever by the limit.
			int max = await configManager.GetValue<int>(ConfigType.DownloadMaxLimit, useAppSettingsDefault: true);
			
			// The semaphore is rebuilt only when the configured limit changes, so callers already
			// waiting keep the old instance; semaphoreReference pins the one this call waited on
			// so it releases that same instance.
			if (this.semaphoreAllRequests == null || lastLimit != max)
			{
				this.semaphoreAllRequests = new SemaphoreSlim(Math.Max(max, 1));
				lastLimit = max;
			}
			
			var semaphoreReference = this.semaphoreAllRequests;
			
			try
			{
				// The slot is held until the download has ended and its callbacks ran.
				await semaphoreReference.WaitAsync();
				await this.InternalRequest(args);
			}
			catch (Exception e)
			{
				IxvelioSystemMessage.Create(SystemMessageType.ExceptionHandled, e).Send();
				// Reports the failure to this request's callback only; RequestCompleted is not
				// raised on this path.
				var result = Mvx.IoCProvider.Resolve<IDownloadResult>();
				var response = Mvx.IoCProvider.Resolve<IDownloadResponse>();
				response.StatusCode = HttpStatusCode.InternalServerError;
				result.Response = response;
				args?.Callback?.Invoke(result);
			}
			finally
			{
				semaphoreReference.Release();
			}
		}

		/// <summary>
		/// Request a url, store cache, follow same order to resend a file for request
		/// </summary>
		/// <param name="args">Arguments to get file</param>
		private async Task InternalRequest(IDownloadArgs args)
		{
			var parameters = new List<IDownloadParameter>();
			// The query string is moved into parameters and stripped from Url, so the token and
			// cache name come from the bare URL plus parameters.
			parameters = new List<IDownloadParameter>(UriUtilitie.ExtractParameters(args.Url));
			args.Url = UriUtilitie.UrlWithoutQuery(args.Url);
			// Rejected requests get BadRequest and never enter a download set.
			if (string.IsNullOrEmpty(args.Url) || args.Type == DownloadType.Undefined)
			{
				var result = Mvx.IoCProvider.Resolve<IDownloadResult>();
				var response = Mvx.IoCProvider.Resolve<IDownloadResponse>();
				response.StatusCode = HttpStatusCode.BadRequest;
				result.Response = response;
				args?.Callback?.Invoke(result);
			}
			else
			{
				foreach (var i in parameters)
				{
					args.AddParameter(i);
				}
				
				var task = this.PrepareRequest?.Invoke(args);
				if (task != null)
				{
					await task;
				}

				// Any type other than InMemory uses the disk set and lock.
				var downloads = args.Type == DownloadType.InMemory ? this.downloadsMemory : this.downloadsDisk;
				var semaphore = args.Type == DownloadType.InMemory ? this.semaphoreMemory : this.semaphoreDisk;
				string backupFileName = string.Empty;
				IDownloadResult downloadResult = null;

				var group = await this.GroupRequest(args, downloads, semaphore);
				// A count above 1 means a request with this token is already running; this one
				// relies on that request's NotifyResult instead of its own download.
				if (group.Downloads.Count > 1)
				{
					if (DebugMode)
					{
						log.DebugFormat("Request já iniciado: {0}", args.Url);
					}

					//N executa mais de uma vez o mesmo request
					return;
				}
                
				try
				{
					if (args.Type == DownloadType.InDisk)
					{
						// The matching Release sits in the finally below and is also conditioned
						// on InDisk.
						await this.semaphoreLimitDiskDownload.WaitAsync();
                    
						if (string.IsNullOrEmpty(args.SaveFileName))
						{
							args.SaveFileName = await this.LocalPath(args);
						}
                    
						if (args.UpdateCacheIfPossible && !string.IsNullOrEmpty(args.SaveFileName) && await this.fileSystem.File.Exists(args.SaveFileName))
						{
							Stream cacheFile = null;
							try
							{
								cacheFile = await this.fileSystem.File.OpenWrite(args.SaveFileName);
								if (cacheFile != null && cacheFile.Length > 0)
								{
									// backupFileName stays empty unless a backup was made, and the
									// restore step below only runs when it is set.
									backupFileName = args.SaveFileName + ".old";

									//Verifica se existe uma backup para apagar se tiver
									await this.fileSystem.File.Delete(backupFileName);
								
									Stream copyToFile = null;
								
									try
									{
										copyToFile = await this.fileSystem.File.Create(backupFileName);

										if (copyToFile != null)
										{
											await cacheFile.CopyToAsync(copyToFile);
										}
									}
									finally
									{
										copyToFile?.Close();
										copyToFile?.Dispose();
									}
								
									copyToFile = null;
								}
							}
							finally
							{
								cacheFile?.Close();
								cacheFile?.Dispose();
							}
						
							cacheFile = null;
						}
                    
						// IgnoreCache removes the cached file so the download below always runs.
						// Without UpdateCacheIfPossible the existing file is used when
						// ResultFromCache reports success.
						if (args.IgnoreCache && await this.fileSystem.File.Exists(args.SaveFileName))
						{
							await this.fileSystem.File.Delete(args.SaveFileName);
						}
						else if (!args.UpdateCacheIfPossible)
						{
							downloadResult = await this.ResultFromCache(args);
						}
					}

					// In-memory requests always reach here with a null result and so always
					// download.
					if (downloadResult == null || !downloadResult.ResponseSuccess)
					{
						string fileName = null;
						string downloadFileName = null;
					
						if (!string.IsNullOrEmpty(args.SaveFileName))
						{
							// For example, "/cache/a.png" becomes "/cache/a.png.downloading" while
							// the download runs.
							fileName = Path.GetFileName(args.SaveFileName);
							downloadFileName = string.Concat(fileName, ".downloading");
							args.SaveFileName = args.SaveFileName.Replace(fileName, downloadFileName);
						}

						DateTime downloadStart = DateTime.Now;
						// The handler captures this download's start time, which InternalVerify
						// uses to skip samples from its first second.
						args.DownloadProgress += info => this.DownloadProgressUpdated(downloadStart, info);
						downloadResult = await this.ExecuteRequest(args);
					
						// On success the temporary file is renamed and FullPath points to the
						// final name; otherwise only the name in args is restored.
						if (!string.IsNullOrEmpty(fileName))
						{
							if (await this.fileSystem.File.Exists(args.SaveFileName) && downloadResult != null)
							{
								await this.fileSystem.File.Rename(args.SaveFileName, fileName);
								args.SaveFileName = args.SaveFileName.Replace(downloadFileName, fileName);
								downloadResult.FullPath = args.SaveFileName;
							}
							else
								args.SaveFileName = args.SaveFileName.Replace(downloadFileName, fileName);

							fileName = null;
							downloadFileName = null;
						}
					}

					if (args.Type == DownloadType.InDisk)
					{
						if (!string.IsNullOrEmpty(backupFileName))
						{
							// When the download fails, the cache name is deleted, the backup is copied
							// into it, and the result is turned into OK with that path so callers still
							// get the old cached content.
							if (downloadResult?.ResponseSuccess == false)
							{
								//deu erro fecha e apaga o pq quer que seja...
								await this.fileSystem.File.Delete(args.SaveFileName);
							
								Stream saveFileCache = null;

								try
								{
									saveFileCache = await this.fileSystem.File.Create(args.SaveFileName);

									if (saveFileCache != null)
									{
										Stream backupCacheFile = null;
									
										try
										{
											backupCacheFile = await this.fileSystem.File.OpenWrite(backupFileName);
											if (backupCacheFile != null)
											{
												await backupCacheFile.CopyToAsync(saveFileCache);
											}
										}
										finally
										{
											backupCacheFile?.Close();
											backupCacheFile?.Dispose();	
										}
									
										backupCacheFile = null;
									}
								}
								finally
								{
									saveFileCache?.Close();
									saveFileCache?.Dispose();
								}

								saveFileCache = null;
								var result = Mvx.IoCProvider.Resolve<IDownloadResponse>();
								result.StatusCode = HttpStatusCode.OK;
								downloadResult.Response = result;
								downloadResult.FullPath = args.SaveFileName;
							}
							
							//Apaga o backup pq a nova ficou em cache com nomes iguais
							await this.fileSystem.File.Delete(backupFileName);
						}

						//apaga o erro caso exista
						if (downloadResult?.ResponseSuccess == false && await this.fileSystem.File.Exists(args.SaveFileName))
						{
							await this.fileSystem.File.Delete(args.SaveFileName);
						}
					}
				}
				catch (Exception e)
				{
					// A failure here still reaches every request in the group, as an error.
					IxvelioSystemMessage.Create(SystemMessageType.ExceptionHandled, e).Send();
					var response = Mvx.IoCProvider.Resolve<IDownloadResponse>();
					response.StatusCode = HttpStatusCode.InternalServerError;
					downloadResult = Mvx.IoCProvider.Resolve<IDownloadResult>();
					downloadResult.Response = response;
				}
				finally
				{
					if (args.Type == DownloadType.InDisk)
					{
						this.semaphoreLimitDiskDownload.Release();
					}
				}
                
				// The group is removed before results go out, so a request arriving after this
				// starts a new download.
				var item = await this.RemoveGroupRequest(args, downloads, semaphore);

				item?.NotifyResult(downloadResult);
				this.RequestCompleted?.Invoke(downloadResult);
			}
		}

		/// <summary>
		/// Prepara o service para ser enviado para o request
		/// </summary>
		/// <param name="service">the service</param>
		[Obsolete]
		public async Task<IDownloadResult> RequestServiceInfo(IUrlServiceModel service)
		{
			// Sends a HEAD request without any slot, grouping or cache handling.
			var args = await Mvx.IoCProvider.Resolve<IUrlService>().Convert(service);
			args.Method = DownloadMethod.HEAD;

			var task = this.PrepareRequest?.Invoke(args);

			if (task != null)
			{
				await task;
			}
			
			return await this.ExecuteRequest(args);
		}

		/// <summary>
		/// Request is not awaited; the returned task completes when the wrapped callback runs,
		/// before the caller's earlier callback is invoked.
		/// </summary>
		public Task<IDownloadResult> Execute(IDownloadArgs args)
		{
			var task = new TaskCompletionSource<IDownloadResult>();

			var oldCallback = args.Callback;
			args.Callback = obj =>
			{
				task.SetResult(obj);
				oldCallback?.Invoke(obj);
			};
			
			this.Request(args);

			return task.Task;
		}

		/// <summary>
		/// Sends a HEAD request for a bare URL, outside the limits and grouping used by Request.
		/// </summary>
		public async Task<IDownloadResult> RequestInfo(string url)
		{
			var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
			args.Method = DownloadMethod.HEAD;
			args.Url = url;

			var task = this.PrepareRequest?.Invoke(args);
			if (task != null)
			{
				await task;
			}

			return await this.ExecuteRequest(args);
		}

		/// <summary>
		/// Returns null both for invalid args, after SendError has called back, and when the
		/// service throws, which is only logged.
		/// </summary>
		private async Task<IDownloadResult> ExecuteRequest(IDownloadArgs arguments)
		{
			IDownloadResult result = null;
			
			if (!UriUtilitie.IsValid(arguments))
			{
				this.SendError(arguments);
				return null;
			}
			
			try
			{
				var service = Mvx.IoCProvider.Resolve<IDownloadResquetService>();
				string url = arguments.Url;
				if (DebugMode)
				{
					log.DebugFormat("Executando request: {0}", url);
				}

				// ConfigureAwait(false) lets the rest of the download path continue off the
				// caller's context.
				result = await service.ExecuteRequest(arguments).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Error(e);
			}
			
			return result;
		}

		private void SendError(IDownloadArgs args)
		{
			if (args == null)
			{
				return;
			}

			var result = Mvx.IoCProvider.Resolve<IDownloadResult>();
			var response = Mvx.IoCProvider.Resolve<IDownloadResponse>();
			response.StatusCode = HttpStatusCode.InternalServerError;
			result.Response = response;
			args?.Callback?.Invoke(result);
		}

		/// <summary>
		/// The lookup and insert happen under the type's lock, so two requests with one token
		/// cannot both create an item.
		/// </summary>
		private async Task<DownloadItem> GroupRequest(IDownloadArgs args, HashSet<DownloadItem> downloads, SemaphoreSlim semaphore)
		{
			await semaphore.WaitAsync();
			
			var token = await this.TokenFromRequest(args);
			var item = downloads.FirstOrDefault(downloadItem => downloadItem?.Token == token);
			if (item == null)
			{
				item = new DownloadItem(token, args);
				downloads.Add(item);
			}
			else
			{
				item.AddDownload(args);
			}

			semaphore.Release();

			return item;
		}

		/// <summary>
		/// Takes the same lock and token as GroupRequest and returns the removed item, or null if
		/// none is found.
		/// </summary>
		private async Task<DownloadItem> RemoveGroupRequest(IDownloadArgs args, HashSet<DownloadItem> downloads, SemaphoreSlim semaphore)
		{
			await semaphore.WaitAsync();
			
			var token = await this.TokenFromRequest(args);
			var item = downloads.FirstOrDefault(downloadItem => downloadItem?.Token == token);
			if (item != null)
			{
				downloads.Remove(item);
			}

			semaphore.Release();

			return item;
		}

		/// <summary>
		/// An existing file gives NotModified with its path; a missing file gives Forbidden and no
		/// path.
		/// </summary>
		private async Task<IDownloadResult> ResultFromCache(IDownloadArgs args)
		{
			if (args == null)
			{
				return null;
			}
			
			var result = Mvx.IoCProvider.Resolve<IDownloadResult>();
			var response = Mvx.IoCProvider.Resolve<IDownloadResponse>();
			result.Response = response;
			var exists = await this.fileSystem.File.Exists(args.SaveFileName).ConfigureAwait(false);
			response.StatusCode = exists ? HttpStatusCode.NotModified : HttpStatusCode.Forbidden;
			result.FullPath = exists ? args.SaveFileName : null;
			
			return result;
		}

		private Task<string> LocalPath(IDownloadArgs request)
		{
			var fileName = this.cacheBuilder.NormalizeURLForCache(request.Url, request.Parameters);
			return this.cacheBuilder.DownloadCache(fileName, false);
		}

		/// <summary>
		/// Hashes the same normalized string that LocalPath turns into a cache name, so requests
		/// that share a token also share a cache file.
		/// </summary>
		private Task<string> TokenFromRequest(IDownloadArgs request)
		{
			return Task.FromResult(Security.MD5.Hash(this.cacheBuilder.NormalizeURLForCache(request.Url, request.Parameters)));
		}

		/// <summary>
		/// async void handler; CheckSemaphore serializes InternalVerify because Progress, LastCheck
		/// and the counters are shared by all downloads.
		/// </summary>
		private async void DownloadProgressUpdated(DateTime startDownload, IDownloadProgress obj)
		{
			await this.CheckSemaphore.WaitAsync();
			try
			{
				this.InternalVerify(startDownload, obj);
			}
			catch (Exception e)
			{
				IxvelioSystemMessage.Create(SystemMessageType.ExceptionHandled, e).Send();
			}
			finally
			{
				this.CheckSemaphore.Release();
			}
		}

		/// <summary>
		/// Collects progress samples from every running download between checks.
		/// </summary>
		private List<IDownloadProgress> Progress = new List<IDownloadProgress>();
		private SemaphoreSlim CheckSemaphore = new SemaphoreSlim(1);
		/// <summary>
		/// Starts at DateTime.MinValue, so the first check never waits on the one-second interval.
		/// </summary>
		private DateTime LastCheck;
		private int downloadAlerts = 0;
		private bool showAlert = false;
		private bool alertVisible;

		/// <summary>
		/// A progress object that is new and at least one second into its download is stored. A
		/// known one triggers a check at most once per second, averaging the stored samples and
		/// clearing them. After more than ten slow checks in a row, the alert is shown once, and
		/// ten minutes after the last check the counter and flag reset.
		/// </summary>
		private void InternalVerify(DateTime startDownload, IDownloadProgress obj)
		{
			if (Progress == null)
			{
				return;
			}
			
			//Caso tenha exedido o numero maximo de checks de downloads lentos
			if (downloadAlerts > 10)
			{
				var minutes = (DateTime.Now - LastCheck).TotalMinutes;
				//ver se passou dos 10 minutos
				if (minutes > 10)
				{
					downloadAlerts = 0;
					showAlert = false;
					return;
				}
				else if (!showAlert)
				{
					showAlert = true;
					this.ShowMessage();
				}
				return;
			}
			
			if (!Progress.Contains(obj))
			{
				var seconds = (DateTime.Now - startDownload).TotalSeconds;
				if (seconds < 1)
				{
					return;
				}
				Progress.Add(obj);
				return;
			}

			//Verifica o intervalo entre a ultima verificação
			var diff = (DateTime.Now - this.LastCheck).TotalSeconds;
			if (diff < 1)
			{
				return;
			}

			// The list already holds obj here, so the count used for the average is at least 1.
			var copy = Progress.ToList();

			//Calcula a Velocidade media
			float localKBps = 0;
			foreach (var p in copy)
			{
				localKBps += p.SpeedInKb;
			}

			//calcula a media
			Progress.Clear();

			// Slow means an average below 30 KB per second, with the summed speed divided by the
			// sample count, and it only counts for files over 1 MB (1048576 bytes). For example,
			// three samples summing 60 give 20, which is slow.
			if ((localKBps / copy.Count) < 30 && obj.TotalSize > 1048576)
			{
				downloadAlerts++; //download lento, mas sendo feito
			}
			else
			{
				downloadAlerts = 0; //Download ok resetando contador!
			}

			LastCheck = DateTime.Now;
		}

		/// <summary>
		/// alertVisible keeps a second alert from opening until a button on the shown one clears
		/// it.
		/// </summary>
		private void ShowMessage()
		{
			if (alertVisible || !lowDownloadAlertEnabled)
			{
				return;	
			}
			
			alertVisible = true;
			var view = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			view.Title = UiMessages.LowInternetConnectionTitle;
			view.Message = UiMessages.LowInternetConnectionMessage;
			view.PositiveLabel = UiMessages.LowInternetConnectionOption;
			view.OptionListen += (theView, button) => alertVisible = false;
			view.Show();
		}
	}
}
