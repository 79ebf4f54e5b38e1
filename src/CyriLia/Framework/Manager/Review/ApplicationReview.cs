/*
 * Every getter reads and deserializes the whole settings object from the config manager, and every
 * setter reads it, changes one field and writes the whole object back, so nothing is cached
 * between calls. A stored value that is missing or empty reads as defaults: no texts, an access
 * count of 0 and a zero delay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Config;

namespace CyriLia.Framework.Manager.Review
{
    /// <summary>
    /// The review prompt's settings, kept as one JSON value under ApplicationReviewConfig.
    /// </summary>
    [LazySingletonIoC]
    public class ApplicationReview : IApplicationReview
    {
        private class Settings
        {
            public Dictionary<ReviewUiOptions, string> Texts { get; set; } = new Dictionary<ReviewUiOptions, string>();
            public int AccessAppRequired { get; set; }
            public TimeSpan DelayBetweenReviews { get; set; }
        }

        private readonly IConfigManager configManager;

        public ApplicationReview(IConfigManager configManager)
        {
            this.configManager = configManager;
        }

        private async Task<Settings> Load()
        {
            var json = await configManager.GetValue<string>(ConfigType.ApplicationReviewConfig, false).ConfigureAwait(false);
            // A stored JSON literal null also gives defaults, because DeserializeObject returns
            // null for it.
            return string.IsNullOrEmpty(json) ? new Settings() : JsonConvert.DeserializeObject<Settings>(json) ?? new Settings();
        }

        private async Task<bool> Save(Action<Settings> change)
        {
            // The current settings are loaded first so the fields not being changed are kept. For
            // example, SetAccessAppRequired(3) rewrites the JSON with the same Texts and
            // DelayBetweenReviews.
            var settings = await Load().ConfigureAwait(false);
            change(settings);
            // The save counts as successful only when SaveConfig returns a non-null result.
            return await configManager.SaveConfig(ConfigType.ApplicationReviewConfig, JsonConvert.SerializeObject(settings)).ConfigureAwait(false) != null;
        }

        public async Task<string> GetValue(ReviewUiOptions uiOption)
        {
            // A text that was never set returns null instead of throwing.
            return (await Load().ConfigureAwait(false)).Texts.TryGetValue(uiOption, out var value) ? value : null;
        }

        public Task<bool> SetValue(ReviewUiOptions uiOption, string value) => Save(s => s.Texts[uiOption] = value);

        public async Task<int> GetAccessAppRequired() => (await Load().ConfigureAwait(false)).AccessAppRequired;

        public Task<bool> SetAccessAppRequired(int value) => Save(s => s.AccessAppRequired = value);

        public async Task<TimeSpan> GetDelayBetweenReviews() => (await Load().ConfigureAwait(false)).DelayBetweenReviews;

        public Task<bool> SetDelayBetweenReviews(TimeSpan delay) => Save(s => s.DelayBetweenReviews = delay);
    }
}
