/*
 * Enabled or disabled switch for the BStamper service, with Disabled as the zero default.
 */
namespace Melsano.TelreTo.Api
{
	public enum BStamperService
	{
		Disabled = 0,
		Enabled = 1
	}
}
