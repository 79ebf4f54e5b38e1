/*
 * Turns a JSON array of library-author wrappers into a list of author models. On any failure it
 * reports the exception, with the raw JSON attached, as a JSON-error system message and returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using Newtonsoft.Json;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Manager.Author
{
	/// <summary>
	/// Author parser.
	/// </summary>
	public static class AuthorParser
	{
		public static List<IAuthorModel> ParseLibrary(string response)
		{
			try
			{
				List<WrapperLibraryAuthor> wrappers = JsonConvert.DeserializeObject<List<WrapperLibraryAuthor>>(response);
				List<IAuthorModel> authors = new List<IAuthorModel>();
				// A JSON "null" body deserializes to null, so this loop throws, and the catch
				// below handles that case too.
				foreach (WrapperLibraryAuthor wrapper in wrappers)
				{
					authors.Add(wrapper.AuthorModel);
				}
				return authors;
			}
			catch (Exception ex)
			{
				// The payload travels with the exception, so whoever receives the message can see
				// the input that failed.
				ex.Data["json"] = response;
				var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
				message.Type = SystemMessageType.JSONError;
				message.Data = ex;
				message.Send();
				// Callers always get a list, never null.
				return new List<IAuthorModel>();
			}
		}
	}
}
