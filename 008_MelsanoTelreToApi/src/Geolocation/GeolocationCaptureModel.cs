namespace Melsano.TelreTo.Api.Geolocation
{
	/// <summary>
	/// A captured position as the device reported it.
	/// </summary>
	public class GeolocationCaptureModel : IGeolocationCaptureModel
	{
		public string Latitude { get; set; }

		public string Longitude { get; set; }

		public string Accuracy { get; set; }
	}
}
