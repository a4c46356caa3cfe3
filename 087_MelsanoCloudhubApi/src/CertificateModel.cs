/*
 * Data holder pairing raw certificate bytes with an optional alias and service name.
 */
namespace Melsano.Cloudhub.Api
{
    public class CertificateModel
    {
        public byte[] Content { get; set; }
        public string? Alias { get; set; }
        public string? ServiceName { get; set; }
    }
}
