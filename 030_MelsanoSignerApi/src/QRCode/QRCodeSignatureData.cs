/*
 * Data of a private signature code, identified by document id.
 */
using System;

namespace Melsano.Signer.Api.QRCode
{
	public class QRCodeSignatureData : QRCodeData
	{
		public override QRCodeTypes Type => QRCodeTypes.Signature;
		public Guid DocumentId { get; set; }
	}
}
