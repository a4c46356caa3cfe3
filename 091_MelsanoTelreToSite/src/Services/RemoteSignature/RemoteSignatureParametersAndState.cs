/*
 * Immutable pairing of remote-signature parameters with a state string, both fixed at
 * construction.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public class RemoteSignatureParametersAndState {
    public RemoteSignatureParameters ToSign { get; }

    public string State { get; }

    /// <summary>
    /// Neither argument is checked, so either may be null.
    /// </summary>
    public RemoteSignatureParametersAndState(RemoteSignatureParameters toSign, string state) {
        ToSign = toSign;
        State = state;
    }
}
