/*
 * Alert kinds numbered from 1, so a default zero value matches no member.
 */
namespace Melsano.TelreTo.Api
{
	public enum AlertTypes
	{
		Blocked = 1,
		LicenseExpired = 2,
		LicenseExpiring = 3,
		LicenseNotLoaded = 4,
	}
}
