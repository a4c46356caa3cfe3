/*
 * Exposes an authentication-preparation response through the shared ToSignHashAndState base,
 * passing on only its to-sign value and its state.
 */
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Client;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// The result of calling <code>IPadesSignatureStarter.PrepareAuthenticationAsync</code>.
    /// </summary>
    public class PrepareAuthenticationResult : ToSignHashAndState
    {
	    internal PrepareAuthenticationResult(PrepareAuthenticationResponse response)
		    : base(toSign: response.ToSign, state: response.State)
	    {
	    }
    }
}
