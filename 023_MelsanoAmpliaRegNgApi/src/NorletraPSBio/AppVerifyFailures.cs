/*
 * Verification failure codes, which lack the NotAvailable value that enrollment failures have.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
	public enum AppVerifyFailures
	{
		NoMatch = 1,
		Unprocessable = 2
	}
}
