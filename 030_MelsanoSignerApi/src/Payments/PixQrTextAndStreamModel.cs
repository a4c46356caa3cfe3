/*
 * Pairs a text value with a Stream of data.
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
