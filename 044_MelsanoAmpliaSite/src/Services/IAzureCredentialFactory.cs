/*
 * Produces an Azure TokenCredential for a given credential request description.
 */
using Azure.Core;

namespace Melsano.Amplia.Site.Services
{
	public interface IAzureCredentialFactory
    {
		TokenCredential GetCredential(AzureCredentialRequest request);
    }

}
