/*
 * Runs a callback for a bio session type and turns any failure into an error naming that type. The
 * error is an ApiException with a session-type code when fromApi is true, otherwise an
 * InvalidOperationException, and the original is kept as the inner exception.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site;

public static class ServiceProviderExtensions {

  private static T getRequiredBioSessionTypedService<T>(BioSessionTypes type, bool fromApi, Func<object, T> action) {
    try {
      return action(type);
    } catch (Exception e) {
      var message = $"Unexpected bio session type: {type}";
      throw fromApi
            ? new ApiException(ErrorCodesV2.BIOSESSION_UNEXPECTED_SESSION_TYPE, message, e)
            : new InvalidOperationException(message, e);
    }
  }

}
