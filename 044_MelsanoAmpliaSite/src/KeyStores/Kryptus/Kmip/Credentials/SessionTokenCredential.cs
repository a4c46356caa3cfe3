/*
 * Credential of type Session whose value holds a single session token string.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public class SessionTokenCredential : Credential
{

	public SessionTokenCredential(string sessionToken)
	{
		CredentialType = KmipCredentialTypes.Session;
		CredentialValue = new SessionTokenCredentialValue(sessionToken);
	}

}
