/*
 * Reads the manual-validation window id that a request must carry in a header, and throws an API
 * error when it cannot be read.
 */
using Melsano.TelreTo.Api;
using Microsoft.AspNetCore.Http;
using System;

namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Extracts the required manual-validation window id from a request's headers.
/// </summary>
public static class BioManualValidationWindow {
	public static Guid GetRequired(IHeaderDictionary headers) {
		// A missing header, a value that does not parse as a GUID and an empty GUID all fail with
		// the same error code.
		if (!headers.TryGetValue("X-Bio-Manual-Validation-Window", out var value)
			|| !Guid.TryParse(value, out var windowId) || windowId == Guid.Empty) {
			throw new ApiException(Api.ErrorCodesV2.BioIdentificationWindowHeaderMissing,
				"The 'X-Bio-Manual-Validation-Window' header must carry a window id (GUID).");
		}
		return windowId;
	}
}
