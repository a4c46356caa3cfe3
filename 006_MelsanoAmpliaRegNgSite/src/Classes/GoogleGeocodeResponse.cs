using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Maps the Google Geocoding API JSON; property names follow its snake_case keys.
/// </summary>
public class GoogleGeocodeResponse
{
    /// <summary>
    /// List of results returned from the API
    /// </summary>
    [JsonProperty(PropertyName = "results")]
    public List<Result> Results { get; set; }
    /// <summary>
    /// Status code from the API request
    /// </summary>
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }
}

/// <summary>
/// Declared at namespace level, so the bare name Result is taken across this namespace.
/// </summary>
public class Result
{
    /// <summary>
    /// Address components
    /// </summary>
    [JsonProperty(PropertyName = "address_components")]
    public List<AddressComponent> AddressComponents { get; set; }
}

public class AddressComponent
{
    /// <summary>
    /// Long name of the address
    /// </summary>
    [JsonProperty(PropertyName = "long_name")]
    public string LongName { get; set; }
    /// <summary>
    /// Short name of the address
    /// </summary>
    [JsonProperty(PropertyName = "short_name")]
    public string ShortName { get; set; }
    /// <summary>
    /// List of types of the address
    /// </summary>
    [JsonProperty(PropertyName = "types")]
    public List<string> Types { get; set; }
}
