namespace Melsano.TelreTo.Site.Classes.Storage;

/// <summary>
/// A validated geolocation capture of a session connection, kept as JSON in
/// BioSessionConnection.GeolocationCaptureJson (coordinates as the validated decimal text).
/// </summary>
public class GeolocationCaptureData : Melsano.TelreTo.Api.Geolocation.IGeolocationCaptureModel
{
	public string Latitude { get; set; }
	public string Longitude { get; set; }
	public string Accuracy { get; set; }
}
