/*
 * Holds a captured identification document: front, back and face crop images, the file as a blob,
 * and its IdentificationDocumentFields.
 */
namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments
{
    public class IdentificationDocumentData
    {
        public BlobModel FrontImage { get; set; }
        public BlobModel BackImage { get; set; }
        public BlobModel FaceCropImage { get; set; }
        public BlobModel File { get; set; }
        public IdentificationDocumentFields Fields { get; set; }
    }
}
