/*
 * Converts values to int or parses JSON; on failure it attaches the input to the exception, sends
 * a Failure system message and returns 0 or null instead of throwing. ApiHost rewrites API
 * addresses onto the configured domain.
 */
using System;
using CyriLia.Framework.Notification;
using Newtonsoft.Json;

namespace IxriTia
{
	public class Util
	{
		public static int SafeConvert(string content)
		{
			// Null or empty returns 0 without a notice, so callers can't tell it from a parsed
			// '0'.
			if (string.IsNullOrEmpty (content)) { return 0; }
			int check = 0;
			try{
				check = Convert.ToInt32(content);
			}catch(Exception e)
			{
				e.Data.Add ("content", content);
				var notice = DataSync.InstanceService.Resolve<IRDPSystemMessage>();
                notice.Type = SystemMessageType.Failure;
				notice.Data = e;
				notice.Send ();
				check = 0;
			}
			return check;
		}

		public static int SafeConvert(object content)
		{
			int check = 0;
			try{
				// Convert.ToInt32 returns 0 for null and rounds fractional numbers to even, so 2.5
				// gives 2.
				check = Convert.ToInt32(content);
			}catch(Exception e)
			{
				e.Data.Add ("content", content);
				var notice = DataSync.InstanceService.Resolve<IRDPSystemMessage>();
                notice.Type = SystemMessageType.Failure;
				notice.Data = e;
				notice.Send ();
				check = 0;
			}
			return check;
		}

		public static dynamic Deserialize(string content)
		{
			dynamic results = null;
			try{
				results = JsonConvert.DeserializeObject<dynamic>(content);
			}catch(Exception e)
			{
				e.Data.Add("content", content);
				var notice = DataSync.InstanceService.Resolve<IRDPSystemMessage>();
                notice.Type = SystemMessageType.Failure;
				notice.Data = e;
				notice.Send();
				results = null;
			}
			return results;
		}

		/// <summary>
		/// The shipped API address, or the same path on the DataSync.ApiDomain setting when one is
		/// stored (runs and tests point it at the stand-in server).
		/// </summary>
		public static string ApiHost(string api)
		{
			if (string.IsNullOrEmpty(DataSync.ApiDomain)) { return api; }
			// Trailing slashes on the domain are trimmed, then only the path of api is kept,
			// dropping its query and fragment; api must be an absolute URI or Uri throws.
			return DataSync.ApiDomain.TrimEnd('/') + new Uri(api).AbsolutePath;
		}
	}
}
