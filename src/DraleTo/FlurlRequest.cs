/*
 * Builds and sends one HTTP request through Flurl for the download framework. A caller sets Url,
 * Method and, optionally, LocalFolderPath and LocalFileName, adds parameters, and then awaits
 * Execute. Execute takes a FlurlClient for the Url's authority from a static cache shared by all
 * instances. SetupParameters then routes each parameter to the query, the body data, a header or a
 * cookie. ExecuteRequest sends the request by Method and turns any exception it catches into a
 * FlurlResponse instead of rethrowing. When both local names are set, the body is written to a
 * file and is not loaded as text.
 */
using Android.Runtime;
using Flurl.Http;
using PCLStorage;
using CyriLia.Framework;
using CyriLia.Framework.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DraleTo
{
	/// <summary>
	/// Preserve(AllMembers) keeps the Xamarin.Android linker from stripping any member of this
	/// class.
	/// </summary>
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadRequest))]
	public class FlurlRequest : IDownloadRequest
	{
		public DownloadMethod Method { get; set; }
		public int TimeOut { get; set; }
		public string Url { get; set; }
		/// <summary>
		/// Holds the parameters added so far. Each Execute reads it again. Dispose sets it to null,
		/// so adding a parameter or calling Execute after Dispose throws.
		/// </summary>
		private List<IDownloadParameter> listParams;
		/// <summary>
		/// Rebuilt on each Execute from GetOrPost parameters, but only for methods other than GET,
		/// DELETE and HEAD. POST sends it form-encoded; POSTJSON, PUT and PATCHJSON send it as
		/// JSON.
		/// </summary>
		private IDictionary<string, object> bodyData;

		/// <summary>
		/// Keyed by scheme, host and port, so any path in Url plays no part in the key.
		/// </summary>
		static Dictionary<string, IFlurlClient> clients = new Dictionary<string, IFlurlClient>();
		/// <summary>
		/// Its count is 1, so only one caller at a time can look up or replace an entry in clients.
		/// It is released in the finally block, even if creating the client throws.
		/// </summary>
		static SemaphoreSlim semaphone = new SemaphoreSlim(1);

		public Action<IDownloadProgress> DownloadProgress { get; set; }

		public FlurlRequest()
		{
			listParams = new List<IDownloadParameter>();
			bodyData = new Dictionary<string, object>();
		}

		public void Dispose()
		{
			listParams?.Clear();
			listParams = null;
			bodyData?.Clear();
			bodyData = null;
	}

		public string DebuggableResource
		{
			get
			{
				// Parameters are sorted by Name and appended after "parameters:", each one
				// preceded by a space and written with its own ToString.
				var list = listParams.OrderBy(parameter => parameter.Name);
				var result = string.Format("url:{0} - parameters:", Url);
				result = list.Aggregate(result, (current, downloadParameter) => string.Format("{0} {1}", current, downloadParameter));
				return result;
			}
		}

		public string TempFolderPath { get; set; }
		public string LocalFolderPath { get; set; }
		public string LocalFileName { get; set; }

		public void AddParameters(List<IDownloadParameter> parameters)
		{
			// A null list is ignored.
			if (parameters == null) return;
			listParams.AddRange(parameters);
		}

		public void AddParameter(IDownloadParameter parameter)
		{
			if (parameter == null) return;
			listParams.Add(parameter);
		}

		public void AddParameter(string Name, string Value, ParameterType type = ParameterType.GetOrPost)
		{
			var p = new FlurlParameter
			{
				Name = Name,
				Value = Value,
				Type = type
			};
			listParams.Add(p);
		}

		public async Task<FlurlResponse> Execute()
		{
			// Url must be absolute. The Uri constructor throws for anything else, and this throw
			// happens before ExecuteRequest's handlers, so it reaches the caller.
			var uri = new System.Uri(Url);
			var baseUrl = uri.GetLeftPart(UriPartial.Authority);

			IFlurlClient client = null;

			await semaphone.WaitAsync().ConfigureAwait(false);

			try
			{
				if (clients.ContainsKey(baseUrl))
				{
					client = clients[baseUrl];
				}

				// A cached client that has been disposed is replaced by a new one under the same
				// key.
				if (client?.IsDisposed == true)
				{
					client = null;
				}

				if (client == null)
				{
					client = new FlurlClient(baseUrl);
					clients[baseUrl] = client;
				}
			}
			finally
			{
				semaphone.Release();
			}

			// The path segments and the query of Url are carried over; more query values can come in
			// as GetOrPost parameters.
			var request = client.Request(uri.Segments.ToArray());
			// SetupParameters runs after this line, so its SetQueryParam calls add to the values
			// copied from Url, or replace one with the same name.
			request.Url.Query = uri.Query.TrimStart('?');
			SetupParameters(request);

			return await ExecuteRequest(request).ConfigureAwait(false);
		}

		private async Task<FlurlResponse> ExecuteRequest(IFlurlRequest request)
		{
			// If Method matches no case, both stay null and the result becomes a synthesized 404.
			System.Net.Http.HttpResponseMessage response = null;
			Exception exception = null;
			try
			{
				switch (Method)
				{
					case DownloadMethod.GET:
						if (string.IsNullOrEmpty(LocalFolderPath) || string.IsNullOrEmpty(LocalFileName))
						{
							// The name match is exact and ignores the parameter type, so any
							// parameter named Accept-Encoding stops the gzip default.
							if (listParams.Find(obj => obj.Name == "Accept-Encoding") == null)
							{
								request.WithHeader("Accept-Encoding", "gzip");
							}

							response = await request.GetAsync();
						}
						else
						{
							response = await ExtensionHttp.Extension.DownloadFileAsync(request, LocalFolderPath, LocalFileName, 4096, DownloadProgress);
						}
						break;

					case DownloadMethod.POST:
						response = await request.PostUrlEncodedAsync(bodyData);
						// An answer asked for on disk (the edition's search database) is saved there, as a GET download is.
						if (!string.IsNullOrEmpty(LocalFolderPath) && !string.IsNullOrEmpty(LocalFileName))
						{
							// The folder is created if it is missing, and any existing file is
							// overwritten. The whole body is copied to disk, so the text load near
							// the end is skipped.
							var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(LocalFolderPath, CreationCollisionOption.OpenIfExists);
							var file = await folder.CreateFileAsync(LocalFileName, CreationCollisionOption.ReplaceExisting);
							using (var fileStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
								await (await response.Content.ReadAsStreamAsync()).CopyToAsync(fileStream);
						}
						break;

					case DownloadMethod.POSTJSON:
						var postData = ConvertToJsonData(bodyData);
						response = await request.PostJsonAsync(postData);
						break;

					case DownloadMethod.PUT:
						var putData = ConvertToJsonData(bodyData);
						response = await request.PutJsonAsync(putData);
						break;

					case DownloadMethod.DELETE:
						response = await request.DeleteAsync();
						break;

					case DownloadMethod.HEAD:
						response = await request.HeadAsync();
						break;

					case DownloadMethod.PATCHJSON:
						var patchData = ConvertToJsonData(bodyData);
						response = await request.PatchJsonAsync(patchData);
						break;
				}
			}
			catch (FlurlHttpTimeoutException exc)
			{
				exception = exc;
			}
			catch (FlurlHttpException exc)
			{
				// Flurl throws this for statuses outside the allowed range. When a response exists
				// it is kept and exception stays null, so the real status and its body text reach
				// the caller.
				if (exc.Call.Response != null)
				{
					response = exc.Call.Response;
				}
				else
				{
					exception = exc;
				}
			}
			catch (Exception exc)
			{
				exception = exc;
			}

			// Without a response, a 404 is synthesized; only a timeout changes it to 408.
			if (response == null)
			{
				response = new System.Net.Http.HttpResponseMessage
				{
					StatusCode = HttpStatusCode.NotFound
				};

				if (exception is System.IO.IOException)
				{
					// An IOException whose message contains "Too many" delays the returned result
					// by two seconds.
					if (exception.Message?.Contains("Too many") == true)
					{
						await Task.Delay(TimeSpan.FromSeconds(2));
					}
				}


				if (exception is FlurlHttpTimeoutException)
				{
					response.StatusCode = HttpStatusCode.RequestTimeout;
				}
			}

			var flurlResponse = new FlurlResponse(response);

			if (exception != null)
			{
				flurlResponse.ErrorMessage = exception.Message;
				// ErrorException gets the stack trace text, not the exception object.
				flurlResponse.ErrorException = exception.StackTrace;

			}


			if (string.IsNullOrEmpty(LocalFolderPath) || string.IsNullOrEmpty(LocalFileName))
			{
				// Content is read only when there is no file target, no kept exception, and the
				// method is not HEAD.
				if (exception == null && Method != DownloadMethod.HEAD)
				{
					await flurlResponse.LoadContent(response);
				}
			}

			return flurlResponse;
		}



		/// <summary>
		/// Expands bracketed keys into nested dictionaries. For example, "user[name]"="Ann",
		/// "user[age]"="3" and "id"="7" give {id:"7", user:{name:"Ann", age:"3"}}. "user[name]"
		/// splits into "user" and "name]". The first part creates or reuses the "user" dictionary,
		/// and the last part, with "]" removed, becomes the leaf key. If a key occurs more than
		/// once at the same place, the first value is kept.
		/// </summary>
		private object ConvertToJsonData(IDictionary<string, object> dictionary)
		{
			var result = new Dictionary<string, object>();

			if (dictionary == null) return result;

			foreach (var nestedKey in dictionary.Keys)
			{
				var keys = nestedKey.Split('[');

				if (keys.Length == 1)
				{
					var firstKey = keys[0];

					if (!result.ContainsKey(firstKey))
					{
						result.Add(firstKey, dictionary[nestedKey]);
					}

					continue;
				}

				var tmpResult = result;
				var key = string.Empty;

				for (var i = 0; i < keys.Length; i++)
				{
					var currentKey = keys[i];
					key = currentKey.Replace("[", "").Replace("]", "");

					var last = i >= keys.Length - 1;

					if (tmpResult?.ContainsKey(key) == false && !last)
					{
						var tmp = new Dictionary<string, object>();
						tmpResult.Add(key, tmp);
						tmpResult = tmp;
					}
					else if (!last)
					{
						tmpResult = tmpResult?[key] as Dictionary<string, object>;
					}
				}

				if (!string.IsNullOrEmpty(key) && !tmpResult.ContainsKey(key))
				{
					tmpResult.Add(key, dictionary[nestedKey]);
				}
			}

			return result;
		}

		private void SetupParameters(IFlurlRequest request)
		{
			// Clearing bodyData first keeps a second Execute on the same object from adding
			// duplicate keys.
			bodyData.Clear();
			request.Headers?.Clear();
			request.Cookies?.Clear();

			foreach (var downloadParameter in listParams)
			{
				try
				{
					switch (downloadParameter.Type)
					{
						case ParameterType.GetOrPost:

							if (Method == DownloadMethod.GET || Method == DownloadMethod.DELETE || Method == DownloadMethod.HEAD)
							{
								request.SetQueryParam(downloadParameter.Name, downloadParameter.Value);
							}
							else
							{
								// A repeated name makes Dictionary.Add throw. The catch below
								// swallows it, so the first value is kept.
								bodyData.Add(downloadParameter.Name, downloadParameter.Value); ;
							}

							break;

						// The reading-history sync sends its fields in the query string.
						case ParameterType.QueryString:
							request.SetQueryParam(downloadParameter.Name, downloadParameter.Value);
							break;

						case ParameterType.Cookie:
							request.WithCookie(downloadParameter.Name, downloadParameter.Value);
							break;

						case ParameterType.Header:
							request.WithHeader(downloadParameter.Name, downloadParameter.Value);
							break;
					}
				}
				catch (Exception exception)
				{
					var message = exception.Message;
				}
			}
		}
	}

}
