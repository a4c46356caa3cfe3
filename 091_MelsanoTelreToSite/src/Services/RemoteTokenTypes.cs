/*
 * Remote token kinds, each tagged with a one-letter Code attribute value.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Services;

public enum RemoteTokenTypes
{
    [Code("a")]
    AuthenticationState = 1,
    [Code("r")]
    RemoteSignatureStateId = 2
}
