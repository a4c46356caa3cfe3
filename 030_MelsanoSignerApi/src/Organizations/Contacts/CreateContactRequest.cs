/*
 * Create request adding nothing to ContactRequestBase, so it uses that validation.
 */
namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class CreateContactRequest : ContactRequestBase
	{
	}
}
