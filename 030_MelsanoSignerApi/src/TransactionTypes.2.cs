/*
 * Transaction kinds numbered 1 to 14, so the default value 0 matches no member. Each kind has a
 * Code string, but the converter writes member names such as ElectronicSignature to JSON, not
 * codes like E_SIG.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// The converter type is written out in full because only Newtonsoft.Json is imported, not its
    /// Converters namespace.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum TransactionTypes
    {
        [Code("DOC")]
        Document = 1,

        [Code("SIG")]
        Signature = 2,

        [Code("E_SIG")]
        ElectronicSignature = 3,

        [Code("APPRV")]
        Approval = 4,

        [Code("NOTARY")]
        Notarization = 5,

        [Code("TSTAMP")]
        Timestamper = 6,

        [Code("SMS")]
        Sms = 7,

        [Code("WPP")]
        Whatsapp = 8,

        [Code("DTVAL")]
        Datavalid = 9,

        [Code("PIXATH")]
        PixAuthentication = 10,

        [Code("ENV")]
        Envelope = 11,

        [Code("LVNES")]
        Liveness = 12,

        [Code("IDSCN")]
        IdScan = 13,

        /// <summary>
        /// This is the highest value at 14, so a new kind would take 15.
        /// </summary>
        [Code("IDSLF")]
        IdScanSelfie = 14,
    }
}
