using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// How the result of a gateway operation was interpreted.
/// </summary>
public enum PaymentGatewayOperationStatus
{
	/// <summary>
	/// Operation succeeded.
	/// </summary>
	[Code("S")]
	Succeeded,
	/// <summary>
	/// Operation failed.
	/// </summary>
	[Code("F")]
	Failed,
	/// <summary>
	/// Information.
	/// </summary>
	[Code("I")]
	Info,
	// Members the site uses that this version lacked (appended).
	Error,
	Success
}
