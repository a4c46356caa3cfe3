/*
 * Access QR code data; adds nothing beyond authority and web URI.
 */
namespace Melsano.Signer.Api.QRCode
{
	public class QRCodeAccessData : QRCodeData
	{
		public override QRCodeTypes Type => QRCodeTypes.Access;
	}
}
