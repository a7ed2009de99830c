/*
 * One claim as a type and value pair; Newtonsoft.Json maps it from JSON fields named typ and val.
 */
using Newtonsoft.Json;

namespace Selsavia.Core.Models
{
    public class UserClaim
    {
        [JsonProperty(PropertyName = "typ")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "val")]
        public string Value { get; set; }
    }
}
