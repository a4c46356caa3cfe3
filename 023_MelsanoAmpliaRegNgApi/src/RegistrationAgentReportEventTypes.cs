/*
 * Event kinds recorded in registration agent reports, each with a short Code; numbering starts at
 * 0, so the enum's default value is Approved.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAgentReportEventTypes
    {
        [Code("APV")]
        Approved = 0,
        [Code("DIS")]
        Disabled = 1,
        [Code("UPD")]
        Updated = 2,
        [Code("CER")]
        CertificateChanged = 3,
        // Members the site (006) uses.
        [Code("AC")] AgentCreated = 4,
        [Code("AD")] AgentDisabled = 5,
        [Code("CE")] Certificate = 6,
        [Code("CON")] Configuration = 7,
        [Code("CRE")] Created = 8,
        [Code("INS")] Instructor = 9,
        [Code("MOD")] Module = 10,
        [Code("RAC")] RegistrationAgentCertificateAdded = 11,
        [Code("RAU")] RegistrationAgentUpdated = 12,
    }
}
