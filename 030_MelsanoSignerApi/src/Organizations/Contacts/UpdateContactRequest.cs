/*
 * Update request adding nothing to ContactRequestBase, keeping the same validation rules.
 */
namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class UpdateContactRequest : ContactRequestBase
	{
	}
}
