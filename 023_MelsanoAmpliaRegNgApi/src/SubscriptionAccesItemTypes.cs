/*
 * Items a subscription can grant access to, each tagged with a Code string and numbered 1
 * (RegistrationAuthority) through 23 (SalesReport) in declared order.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SubscriptionAccesItemTypes
    {
        [Melsano.DataAnnotations.Code("R_AUTH")]
        RegistrationAuthority = 1,
        [Melsano.DataAnnotations.Code("SP")]
        ServicePlace,
        [Melsano.DataAnnotations.Code("R_AGENT")]
        RegistrationAgent,
        [Melsano.DataAnnotations.Code("USER")]
        User,
        [Melsano.DataAnnotations.Code("EQUIPMENT")]
        Equipment,
        /// <summary>
        /// The code CR belongs to ComplianceReport here, while NotificationTypes uses CR for
        /// CertificateRevoked, so a code is unique only within its own enum.
        /// </summary>
        [Melsano.DataAnnotations.Code("CR")]
        ComplianceReport,
        [Melsano.DataAnnotations.Code("STB")]
        SignatoryTradeBoard,
        [Melsano.DataAnnotations.Code("EA")]
        ExpirationAlert,
        [Melsano.DataAnnotations.Code("DASHBOARD")]
        Dashboard,
        [Melsano.DataAnnotations.Code("ACI_R")]
        AciReport,
        [Melsano.DataAnnotations.Code("REQUEST_R")]
        RequestReport,
        [Melsano.DataAnnotations.Code("EMISSION_R")]
        EmissionReport,
        [Melsano.DataAnnotations.Code("QUANTITY_R")]
        QuantityReport,
        [Melsano.DataAnnotations.Code("REVOCATION_R")]
        RevocationReport,
        [Melsano.DataAnnotations.Code("MC")]
        ManualCapture,
        [Melsano.DataAnnotations.Code("EVENT_N")]
        EventNotification,
        [Melsano.DataAnnotations.Code("EV")]
        ExternalValidation,
        [Melsano.DataAnnotations.Code("FD")]
        FiscalDocument,
        /// <summary>
        /// User_ (19) and User (4) are separate members with separate codes, USER_ and USER; the
        /// same holds for Dashboard_ (21) and Dashboard (9), so code that maps these values must
        /// keep each pair apart.
        /// </summary>
        [Melsano.DataAnnotations.Code("USER_")]
        User_,
        [Melsano.DataAnnotations.Code("RENOVATION")]
        Renovation,
        [Melsano.DataAnnotations.Code("DASHBOARD_")]
        Dashboard_,
        [Melsano.DataAnnotations.Code("OC")]
        OrderControl,
        [Melsano.DataAnnotations.Code("SALES_R")]
        SalesReport,
    }
}
