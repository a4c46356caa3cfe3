/*
 * Abstract base for issuing-start requests: an optional CSR with its file name, the crypto device
 * provider, serial, manufacturer and model, and a private key id. Only manufacturer, model and key
 * id are length-capped, and none of these fields is required here.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public abstract class StartCertificateIssuingRequest
    {
        public string Csr { get; set; }
        public string CsrFileName { get; set; }
        public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }
        public string CryptoDeviceSerialNumber { get; set; }
        [MaxLength(255)]
        public string CryptoDeviceManufacturer { get; set; }
        [MaxLength(255)]
        public string CryptoDeviceModel { get; set; }
        [MaxLength(200)]
        public string PrivateKeyId { get; set; }
    }
}
