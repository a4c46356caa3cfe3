namespace Melsano.Signer.Api
{
    /// <summary>
    /// Authentication methods of an electronic signature (members as the site uses them).
    /// </summary>
    public enum AuthenticationTypes
    {
        EmailToken,
        Account,
        TicketEmail,
        Api,
        PhoneSmsCode,
        PhoneWhatsAppCode,
        SmsToken,
        WhatsappToken,
        AuthenticatorApplication,
        Selfie,
        Datavalid,
        Pix,
        Liveness,
        IdScan,
        AdvancedCertificate,
        Email,
        Whatsapp,
        EmailCode,
        EmailEcodeVerificationToken,
        SmsCode,
        WhatsappCode,
        OneTimePassword,
        EmailAddress,
        DatavalidAuthentication,
        WHATSAPP,
        SELFIE,
        SMS,
        OTP,
        DATAVALID,
        EMAIL,
        PIX,
        LIVENESS,
        IDSCAN,
        Otp,
        Liveness3D,
        // Members the site uses that this version lacked (appended).
        AccountVerification,
        Application
    }
}
