using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Used by the Biometrics component to describe the image match.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum Probability {
    /// <summary>
    /// Score ranging from 0 to 20%.
    /// </summary>
    VeryLow = 0,
    /// <summary>
    /// Score ranging from 20% to 45%.
    /// </summary>
    Low = 1,
    /// <summary>
    /// Score ranging from 45% to 80%.
    /// </summary>
    High = 2,
    /// <summary>
    /// Score ranging from 80 to 100.
    /// </summary>
	VeryHigh = 3,
	// Members the site uses that this version lacked (appended).
	Conclusive,
	Medium
}
