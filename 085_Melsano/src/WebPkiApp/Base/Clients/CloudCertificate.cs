/*
 * Pairs a certificate's raw bytes with a string identifier; both start null until set.
 */
namespace Melsano.WebPkiApp.Base.Clients
{
    public class CloudCertificate
    {
        public byte[] Bytes { get; set; }
        public string Id { get; set; }
    }
}
