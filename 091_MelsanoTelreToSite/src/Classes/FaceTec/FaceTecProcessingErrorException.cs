using Melsano.FaceTec.Api;
using Melsano.FaceTec.Client;
namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// FaceTec Server reported that it could not process a request: the response carries an
/// error, or it was not processed.
/// </summary>
public class FaceTecProcessingErrorException : FaceTecApiException {
	public FaceTecProcessingErrorException(FaceTecBaseResponse response) :
		base($"FaceTec Server could not process the request (wasProcessed: {response.WasProcessed}, error: {response.Error})") { }

	/// <summary>
	/// A missing or false error flag alone is not a processing error; an unprocessed response
	/// always is.
	/// </summary>
	public static bool IsProcessingError(FaceTecBaseResponse response) {
		return response.Error == true || !response.WasProcessed;
	}
}
