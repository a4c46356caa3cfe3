/*
 * Adds the host authority and the rebuilt web URI shared by parsed QR codes.
 */
using System;

namespace Melsano.Signer.Api.QRCode
{
	public abstract class QRCodeData : BaseQRCodeData
	{
		public string Authority { get; set; }
		public Uri Uri { get; set; }
	}
}
