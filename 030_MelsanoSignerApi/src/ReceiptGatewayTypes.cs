using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Types of Gateway
/// </summary>
public enum ReceiptGatewayTypes
{
	/// <summary>
	/// https://nfeio.docs.apiary.io/#reference/0/companies/get-load-a-list-of-your-companies
	/// </summary>
	[Code("NFEIO")]
	NFEio = 0
}
