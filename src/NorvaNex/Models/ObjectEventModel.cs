using System.Threading.Tasks;
using Newtonsoft.Json;
using NorvaNex.Utils;

namespace NorvaNex.Models
{
    /// <summary>
    /// Base of an event's payload; Prepare fills what is computed before the payload is stored.
    /// </summary>
    public class ObjectEventModel
    {
        /// <summary>
        /// When the event happened, in milliseconds since 1970 UTC.
        /// </summary>
        [JsonProperty("performed_at")]
        public long PerformedAt { get; set; }

        /// <summary>
        /// An event given no time happened now.
        /// </summary>
        public virtual Task Prepare()
        {
            if (PerformedAt == 0)
                PerformedAt = EpochTimeUtil.GetNowEpochUtc();
            return Task.FromResult(0);
        }
    }
}
