namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The payload (image, key and data) the FortFace SDK sends in capture calls.</summary>
public class FortFaceSdkRequest {
	/// <summary>The base64 encoded photo.</summary>
	public string? ImgData { get; set; }
	/// <summary>The key generated along with the image.</summary>
	public string? Key { get; set; }
	/// <summary>The data generated along with the image.</summary>
	public string? Data { get; set; }
}
