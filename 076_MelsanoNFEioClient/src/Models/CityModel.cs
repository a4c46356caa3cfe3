/*
 * JSON shape of a city: a code and a name, both kept as strings.
 */
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class CityModel
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
