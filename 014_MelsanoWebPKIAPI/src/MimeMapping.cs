namespace Melsano.WebPKI.API
{
	/// <summary>
	/// File extensions of content types (DownloadToFolder names the downloaded file with it).
	/// </summary>
	internal static class MimeMapping
	{
		/// <summary>
		/// The extension with its dot (".pdf"), or null for an unknown content type.
		/// </summary>
		internal static string GetExtension(string contentType)
		{
			var extension = HeyRed.Mime.MimeTypesMap.GetExtension(contentType.Split(';')[0].Trim());
			return string.IsNullOrEmpty(extension) ? null : "." + extension;
		}
	}
}
