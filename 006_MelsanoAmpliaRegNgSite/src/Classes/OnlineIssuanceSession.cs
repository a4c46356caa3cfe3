/*
 * Session state for online issuance: order number, CSR, the agreement transfer data id and the
 * holder certificate blob id. Deserialize restores it from its JSON string.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class OnlineIssuanceSession : ApiSession 
{
	public string OrderNumber { get; set; }
	public string Csr { get; set; }
	public Guid AgreementTransferDataId { get; set; }
	public Guid HolderCertificateBlobId { get; set; }
	public static OnlineIssuanceSession Deserialize(string serialized) 
	{
		return JsonConvert.DeserializeObject<OnlineIssuanceSession>(serialized);
	}
}
