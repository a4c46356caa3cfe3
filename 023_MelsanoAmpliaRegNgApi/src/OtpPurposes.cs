using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Why an OTP was issued. VideoconferenceInvite (3, code VCI) is kept only to build the right
    /// notification. Per its obsolete message, every other check should use Videoconference (2).
    /// The attribute only raises a compile-time warning.
    /// </summary>
    public enum OtpPurposes
    {
        /// <summary>
        /// The OTP is used to gain access to, or notification of, a video identification process.
        /// </summary>
        [Code("VI")]
        VideoIdentification = 1,

        /// <summary>
        /// The OTP is used to gain access to, or notification of, a videoconference.
        /// </summary>
        [Code("VC")]
        Videoconference = 2,

        /// <summary>
        /// The OTP is used to gain access to, or notification of, a videoconference. (This is the same as <see cref="Videoconference"/> it is deprecated)
        /// </summary>
        [Code("VCI")]       
        [System.Obsolete("This should only be used for create correct notification, all other cases and checks shoud use Videoconference instead")]
        VideoconferenceInvite = 3,

        /// <summary>
        /// The OTP is used to gain access to, or notification of, a holder email validation process.
        /// </summary>
        [Code("HEV")]
        HolderEmailValidation = 4,

        /// <summary>
        /// Holder email verification to online issuance
        /// </summary>
        [Code("OI")]
        OnlineIssuance = 5,
        // Members the site (006) uses.
        [Code("AVC")] AcceptVideoConferenceTerms = 6,
        [Code("HEV")] EmailValidation = HolderEmailValidation, // the holder e-mail validation under the names its pieces use: the link's validity (EmailValidation), the pre-validation link and status (PreValidation), the invite, code and acceptance (ValidateHolderEmail), the e-mail destination (HolderEmailValidation)
        [Code("HI")] HolderIdentification = 8,
        [Code("IDE")] Identification = 9,
        [Code("OIV")] OrderIssuerValidation = 10,
        [Code("OTH")] Other = 11,
        [Code("PC")] PhoneChange = 12,
        [Code("PV")] PhoneValidation = 13,
        [Code("HEV")] PreValidation = HolderEmailValidation,
        [Code("SD")] SignDocument = 15,
        [Code("HEV")] ValidateHolderEmail = HolderEmailValidation,
        [Code("VC")] VideoConference = Videoconference,
    }
}
