/*
 * Detailed device view built on DeviceSummary. It adds optional latitude, longitude and accuracy,
 * an IP address, the certificate thumbprint and the user agent. It also nests summaries of the
 * service place, registration agent and registration authority, plus a nullable audit date, due
 * date and audit status.
 */
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Api.ServicePlaces;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceModel : DeviceSummary
    {        
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Accuracy { get; set; }
        public string IpAddress { get; set; }
        public string CertificateThumbprint { get; set; }
        public string UserAgent { get; set; }
        public ServicePlaceSummary ServicePlace { get; set; }
        public RegistrationAgentInfo RegistrationAgent { get; set; }
        public AuthoritySummary RegistrationAuthority { get; set; }
        public DateTimeOffset? AuditDate { get; set; }
        public DateTimeOffset? AuditDueDate { get; set; }
        public DeviceAuditStatus? AuditStatus { get; set; }
    }
}
