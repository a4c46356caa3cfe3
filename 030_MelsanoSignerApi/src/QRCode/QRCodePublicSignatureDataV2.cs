/*
 * Data of a version-2 public signature code: document key, plus a text ticket, a ticket id, or
 * both.
 */
using System;

namespace Melsano.Signer.Api.QRCode
{
	public class QRCodePublicSignatureDataV2 : QRCodeData
	{
		public override QRCodeTypes Type => QRCodeTypes.PublicSignatureV2;
		public string DocumentKey { get; set; }
		public string Ticket { get; set; }
		public Guid? TicketId { get; set; }
	}
}
