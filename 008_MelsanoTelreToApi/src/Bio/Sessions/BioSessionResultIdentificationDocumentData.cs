namespace Melsano.TelreTo.Api.Bio.Sessions
{
    /// <summary>
    /// Plain settable data holder with no validation; any of the three images can stay null
    /// independently, so callers must check each before use rather than assuming a complete set.
    /// </summary>
    public class BioSessionResultIdentificationDocumentData
	{
        /// <summary>
        /// The image for the front of the document. May be null if the segmentation process did not identify this image.
        /// </summary>
		public BlobModel FrontImage { get; set; }

        /// <summary>
        /// The image for the back of the document. May be null if the segmentation process did not identify this image.
        /// </summary>
		public BlobModel BackImage { get; set; }

        /// <summary>
        /// The face crop image detected by the service. May be null if the segmentation process did not succeed for some reason.
        /// </summary>
		public BlobModel FaceCropImage { get; set; }
	}
}
