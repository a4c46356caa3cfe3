namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    /// <summary>
    /// Represents a part of a blob upload.
    /// </summary>
    public class UploadPart {
        /// <summary>
        /// The number (index) of the part.
        /// </summary>
        public int PartNumber { get; private set; }
        /// <summary>
        /// The ETag of the part.
        /// </summary>
        public string ETag { get; private set; }

        /// <summary>
        /// Creates a UploadPart object to represent a part of a blob upload.
        /// </summary>
        /// <param name="partNumber">The number (index) of the part.</param>
        /// <param name="eTag">The ETag of the part.</param>
        public UploadPart(int partNumber, string eTag) {
            // Part numbers are stored as given; no range check is done here.
            this.PartNumber = partNumber;
            this.ETag = eTag;
        }
    }
}
