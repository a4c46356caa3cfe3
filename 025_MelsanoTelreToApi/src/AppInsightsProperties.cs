/*
 * Seven property keys, numbered 0 to 6, for RFC 3161 status, errors and REST calls.
 */
namespace Melsano.TelreTo.Api
{
	public enum AppInsightsProperties
	{
		Rfc3161StatusInfo = 0,
		Rfc3161StatusCode = 1,
		Rfc3161FailureInfo = 2,
		TelreToErrorCode = 3,
		TelreToFailedUrl = 4,
		RestResource = 5,
		RestOperation = 6
	}
}
