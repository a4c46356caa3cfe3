/*
 * One delivery entry: a SentToType plus the sent_to destination string.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;

public class SentToResponse
{
    [JsonProperty("type")]
    public SentToType Type { get; set; }

    [JsonProperty("sent_to")]
    public string SentTo { get; set; }
}
