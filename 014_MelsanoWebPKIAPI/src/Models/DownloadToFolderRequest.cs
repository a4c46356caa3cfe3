/*
 * Request to save a URL's content under a filename in a folder, and the saved name and length.
 */
namespace Melsano.WebPki.CommonApi {

    public class DownloadToFolderRequest {
		public string Url { get; set; }
		public string FolderPath { get; set; }
		public string Filename { get; set; }
	}

	public class DownloadToFolderResponse {
		public string Filename { get; set; }
		public int Length { get; set; }
	}
}
