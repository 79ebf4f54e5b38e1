/*
 * A SQLite-mapped record for one user interaction. Besides its scalar columns, it stores extra
 * properties as a JSON string. The dictionary constructor takes name and category out of the input
 * and serialises the remaining entries into Json. JsonPropertyToDictionary reverses that step.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Repository;
using SQLite;

namespace NorvaNex
{
	public class UserInteractionHub : IModelBase
	{

		public UserInteractionHub() { }
		/// <summary>
		/// Mutates the caller's dictionary. For example, {"name":"open","category":"ui","page":3}
		/// gives Action "open", Category "ui" and Json {"page":3}. A missing key gives "", and a
		/// non-string value gives null.
		/// </summary>
		public UserInteractionHub(Dictionary<string, object> jsonDic, string category = "")
		{
			Category = category;
			Action = jsonDic.ContainsKey("name") ? jsonDic["name"] as string : "";
			jsonDic.Remove("name");
			Category = jsonDic.ContainsKey("category") ? jsonDic["category"] as string : "";
			jsonDic.Remove("category");

			DictionaryToJsonProperty(jsonDic);
		}

		public UserInteractionHub(string category):this()
        {
			Category = category;
        }

		/// <summary>
		/// SQLite assigns Id on insert.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public InteractionType Type { get; set; }
		public string Category { get; set; }
		public string Action { get; set; }
		public double Value { get; set; }
		public DateTime SendAt { get; set; }
		public string Json { get; set; }

		public bool IsSend { get; set; }
		public bool IsStoraged { get; }

		public void DictionaryToJsonProperty(Dictionary<string, object> dic)
		{
			Json = JsonConvert.SerializeObject(dic);
		}
		public Dictionary<string, object> JsonPropertyToDictionary()
		{
			// Null or whitespace Json yields an empty dictionary rather than null; malformed JSON
			// makes Json.NET throw.
			if (string.IsNullOrEmpty(this.Json?.Trim())) { return new Dictionary<string, object>(); }
			return JsonConvert.DeserializeObject<Dictionary<string, object>>(this.Json);
		}

		/// <summary>
		/// Only four fields are rendered; Id, Type, SendAt and IsSend are left out.
		/// </summary>
		public override string ToString()
		{
			return new JObject {
				["Category"] = Category,
				["Action"] = Action,
				["Value"] = Value,
				["Json"] = Json
			}.ToString();

		}

	}
}
