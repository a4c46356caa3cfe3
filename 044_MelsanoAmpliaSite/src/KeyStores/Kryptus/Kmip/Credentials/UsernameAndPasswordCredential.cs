/*
 * Credential of type UsernameAndPassword whose value holds the given username and password as two
 * text items.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public class UsernameAndPasswordCredential : Credential
{

	public UsernameAndPasswordCredential(string username, string password)
	{
		CredentialType = KmipCredentialTypes.UsernameAndPassword;
		CredentialValue = new UsernameAndPasswordCredentialValue(username, password);
	}

}
