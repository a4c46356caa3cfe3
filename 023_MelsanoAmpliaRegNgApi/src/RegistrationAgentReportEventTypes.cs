using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 0, so an unset value reads as Approved.
    /// </summary>
    public enum RegistrationAgentReportEventTypes
    {
        [Code("APV")]
        Approved = 0,
        [Code("DIS")]
        Disabled = 1,
        [Code("UPD")]
        Updated = 2,
        [Code("CER")]
        CertificateChanged = 3
    }
}
