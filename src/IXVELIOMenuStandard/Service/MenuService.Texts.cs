using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace IXVELIOMenuStandard.Service
{
    public partial class MenuService
    {
        /// <summary>
        /// Loads the interface texts of the language: the embedded UiMessages_&lt;language&gt;.json
        /// (a JSON object of text name to text), else the one of its base language ("pt" for
        /// "pt-BR"), and sets each through UpdateText. An empty, unknown or unreadable language keeps
        /// the texts as they are.
        /// </summary>
        void LoadTexts(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
                return;

            var name = language.Trim().Replace('_', '-').ToLowerInvariant();
            var stream = SystemUtilities.Resource("UiMessages_" + name + ".json");
            var separator = name.IndexOf('-');
            if (stream == null && separator > 0)
                stream = SystemUtilities.Resource("UiMessages_" + name.Substring(0, separator) + ".json");
            if (stream == null)
                return;

            Dictionary<string, string> texts;
            try
            {
                using (var reader = new StreamReader(stream))
                    texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return;
            }

            foreach (var text in texts ?? new Dictionary<string, string>())
                UpdateText(text.Key, text.Value);
        }
    }
}
