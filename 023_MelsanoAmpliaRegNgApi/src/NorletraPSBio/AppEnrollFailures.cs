/*
 * Enrollment failure codes, numbered from 1, so a default zero value matches no member.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
	public enum AppEnrollFailures
	{
		NoMatch = 1,
		Unprocessable = 2,
		NotAvailable = 3
	}
}
