using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Report types to specify organization type
/// </summary>
public enum OrganizationsInvoicesReportTypes {
    /// <summary>
    /// All organizations
    /// </summary>
    All,
	/// <summary>
	/// Only normal organizations
	/// </summary>
	Organizations,
	/// <summary>
	/// Only personal accounts
	/// </summary>
	PersonalAccounts,
	// Members the site uses that this version lacked (appended).
	OrganizationOnly,
	PersonalAccountOnly
}
