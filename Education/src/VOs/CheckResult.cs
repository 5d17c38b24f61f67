/*
 * JSON-mapped pair of a text and an integer result.
 */
using Newtonsoft.Json;

namespace Education.VOs
{
    public class CheckResult
    {
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("result")]
        public int Result { get; set; }
    }
}
