/*
 * Billable transaction types, written to JSON as member names by StringEnumConverter and tied to
 * short codes by the Code attribute. Values start at 1, so the default value 0 matches no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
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
        /// IdScanSelfie is the last pinned value (14). The members after it take implicit values 15
        /// to 20 in declaration order, running from DocumentCreation to WhatsappAuthenticationCode,
        /// so inserting one among them would renumber those that follow.
        /// </summary>
        [Code("IDSLF")]
        IdScanSelfie = 14,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("DCR")]
        DocumentCreation,
        [Melsano.DataAnnotations.Code("ESI")]
        EletronicSignature,
        [Melsano.DataAnnotations.Code("ISI")]
        ICPSignature,
        [Melsano.DataAnnotations.Code("IDC")]
        IpesDocumentCreation,
        [Melsano.DataAnnotations.Code("SAC")]
        SmsAuthenticationCode,
        [Melsano.DataAnnotations.Code("WAC")]
        WhatsappAuthenticationCode
    }
}
