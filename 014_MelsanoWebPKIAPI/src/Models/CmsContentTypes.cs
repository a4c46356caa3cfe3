/*
 * Lists CMS content types with explicit values 0 to 6, so an unset field reads as Data.
 */
namespace Melsano.WebPKI.API.Models {
	public enum CmsContentTypes {
		Data = 0,
		SignedData = 1,
		EnvelopedData = 2,
		DigestedData = 3,
		EncryptedData = 4,
		AuthenticatedData = 5,
		TstInfo = 6
	}
}
