/*
 * Wraps a managed certificate's content as a raw byte array.
 */
namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ManagedCertificateContentModel
    {
        public byte[] Content { get; set; }
    }
}
