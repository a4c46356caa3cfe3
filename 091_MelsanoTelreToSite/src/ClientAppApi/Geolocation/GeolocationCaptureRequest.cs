/*
 * A geolocation capture request whose coordinates and accuracy arrive as strings, each limited to
 * 32 characters.
 */
using Melsano.TelreTo.Api.Geolocation;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Geolocation;

/// <summary>
/// All three values stay strings, not numbers. Under model validation, a value longer than 32
/// characters fails its MaxLength check.
/// </summary>
public class GeolocationCaptureRequest : IGeolocationCaptureModel
{
    /// <summary>
    ///     Latitude
    /// </summary>
    [MaxLength(32)]
    public string Latitude { get; set; }

    /// <summary>
    ///     Longitude
    /// </summary>
    [MaxLength(32)]
    public string Longitude { get; set; }

    /// <summary>
    ///     Measurement accuracy
    /// </summary>
    [MaxLength(32)]
    public string Accuracy { get; set; }
}
