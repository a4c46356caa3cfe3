using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Availables providers for payment processing
/// </summary>
public enum PaymentGatewayTypes
{
	/// <summary>
	/// https://dev.iugu.com/
	/// </summary>
	[Code("IUGU")]
	Iugu = 0
	// Members the site uses that this version lacked (appended).
}
