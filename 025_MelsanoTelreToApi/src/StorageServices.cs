/*
 * Storage back ends numbered from 1, so a default zero value matches no member.
 */
namespace Melsano.TelreTo.Api
{
	public enum StorageServices
	{
		Disabled = 1,
		Local = 2,
		Azure = 3,
		AmazonS3 = 4,
	}
}
