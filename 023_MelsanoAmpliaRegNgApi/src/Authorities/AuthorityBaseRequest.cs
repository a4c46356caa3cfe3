/*
 * Input fields that authority requests inherit on top of the subscription request: a process
 * number, six link fields of up to 300 characters each, a required legal representative and
 * coordinator, and an optional logo.
 */
using Melsano.AmpliaRegNg.Api.LegalRepresentant;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class AuthorityBaseRequest : SubscriptionRequest
    {
        /// <summary>
        /// Required rejects null, empty or whitespace text, and the regular expression must match
        /// the whole value, so "00123" passes while "12-3" fails, as do 21 digits under the length
        /// cap.
        /// </summary>
        [Required]
        [RegularExpression("[0-9]*")]
        [MaxLength(20)]
        public string ProcessNumber { get; set; }

        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string CertificateRenewalLink { get; set; }

        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string OnlineEmissionLink { get; set; }

        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string CloudEmissionLink { get; set; }

        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string SiteLink { get; set; }


        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string RevocationLink { get; set; }


        [MaxLength(300)]
        [AbsoluteHypertextUrl]
        public string RepositoryLink { get; set; }


        [Required]
        public LegalRepresentantRequest LegalRepresentant { get; set; }

        [Required]
        public UserContactRequest Coordinator { get; set; }

        public Spa.Api.UploadModel Logo { get; set; }
    }
}
