namespace Melsano.WebPki.CommonApi {
	public class FileModel {
		/// <summary>
		/// Full path to the file
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Length in bytes
		/// </summary>
		public long Length { get; set; }

		/// <summary>
		/// Just the name of the file, i.e, just the actual filename without paths.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Id of the buffered content holding a file too large to return at once.
		/// </summary>
		public string StreamId { get; set; }
	}

}
