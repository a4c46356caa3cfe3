/*
 * Data of a public signature code: document key as text, flow action id, optional rule user id.
 */
using System;

namespace Melsano.Signer.Api.QRCode
{
	public class QRCodePublicSignatureData : QRCodeData
	{
		public override QRCodeTypes Type => QRCodeTypes.PublicSignature;
		public string DocumentKey { get; set; }
		public Guid FlowActionId { get; set; }
		public Guid? RuleUserId { get; set; }
	}
}
