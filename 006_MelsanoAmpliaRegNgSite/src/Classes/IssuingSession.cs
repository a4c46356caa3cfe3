/*
 * Session state carried across issuing steps: the order number, the CSR, a pending agreement id
 * with the hash to sign, crypto device details, and ADSS user and key ids. Deserialize restores it
 * from its JSON string.
 */
using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class IssuingSession: ApiSession
{
	public string OrderNumber { get; set; }
	public string Csr { get; set; }
	public Guid PendingAgreementId { get; set; }
	public byte[] ToSignHash { get; set; }
	/// <summary>
	/// Null when no crypto device provider has been recorded for the session.
	/// </summary>
	public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }
	public string CryptoDeviceSerialNumber { get; set; }
	public string CryptoDeviceManufacturer { get; set; }
	public string CryptoDeviceModel { get; set; }
	public string AdssUserId { get; set; }
	public string AdssKeyId { get; set; }
	public static IssuingSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<IssuingSession>(serialized);
	}
}
