/*
 * Session state for an online issuance agreement step: order number, CSR, signed agreement id, the
 * agreement hash to sign and the holder certificate blob id. Deserialize restores it from JSON.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class OnlineIssuanceAgreementSession : ApiSession
{
	public string OrderNumber { get; set; }
	public string Csr { get; set;  }
	public Guid SignedAgreementId { get; set; }
	public byte[] AgreementToSignHash { get; set; }
	public Guid HolderCertificateBlobId { get; set; }
	public static OnlineIssuanceAgreementSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<OnlineIssuanceAgreementSession>(serialized);
	}
}
