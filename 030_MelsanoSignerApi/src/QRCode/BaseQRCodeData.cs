/*
 * Root of the QR code data types; each subclass fixes Type read-only.
 */
namespace Melsano.Signer.Api.QRCode
{
	public abstract class BaseQRCodeData
	{
		public abstract QRCodeTypes Type { get; }
	}
}
