/*
 * Pairs a Pix text string with a Stream in one object.
 */
using System.IO;

namespace Melsano.Signer.Api.Payments
{
	public class PixQrTextAndStreamModel
	{
		public string Text { get; set; }
		public Stream Stream { get; set; }
	}
}
