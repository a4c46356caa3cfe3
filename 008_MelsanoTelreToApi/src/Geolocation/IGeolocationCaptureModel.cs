/*
 * Carries a captured position's latitude, longitude and accuracy as text.
 */
namespace Melsano.TelreTo.Api.Geolocation
{
	public interface IGeolocationCaptureModel
	{
		string Latitude { get; set; }

		string Longitude { get; set; }

		string Accuracy { get; set; }
	}
}
