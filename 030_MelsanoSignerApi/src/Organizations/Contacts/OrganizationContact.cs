using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
namespace Melsano.Signer.Api.Organizations.Contacts
{
	/// <summary>
	/// Implicit values start at 0, so member order is part of the numeric contract.
	/// </summary>
	public enum ContactOrigin 
	{
		Contact,
		OrganizationUser,
		ExternalOrganizationUser,
		// Other names the site uses for the same origins.
		ExternalUser = ExternalOrganizationUser,
		Global = ExternalOrganizationUser,
		Subscription = OrganizationUser,
		User = OrganizationUser
	}

	public enum BatchCreateContactsType
	{
		Contacts,
		Csv,
		// Members the site uses that this version lacked (appended).
		CsvFile,
		JsonList
	}
}
