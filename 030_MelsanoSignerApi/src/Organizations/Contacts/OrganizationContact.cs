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
		// Members the site uses that this version lacked (appended).
		ExternalUser,
		Global,
		Subscription,
		User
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
