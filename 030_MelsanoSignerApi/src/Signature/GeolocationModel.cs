namespace Melsano.Signer.Api.Signature;

public class GeolocationModel
{
     /// <summary>
     /// Geolocation latitude
     /// </summary>
     public double? Latitude { get; set; }

     /// <summary>
     /// Geolocation longitude
     /// </summary>
     public double? Longitude { get; set; }

     /// <summary>
     /// Geolocation accuracy in meters
     /// </summary>
     public double? Accuracy { get; set; }
     
     /// <summary>
     /// True when at least one of latitude, longitude or accuracy is present.
     /// </summary>
     public bool HasAny() => Latitude.HasValue || Longitude.HasValue || Accuracy.HasValue;
     /// <summary>
     /// True only when latitude, longitude and accuracy are all present; partial data returns
     /// false.
     /// </summary>
     public bool HasAll() => Latitude.HasValue && Longitude.HasValue && Accuracy.HasValue;
}
