/*
 * Cloud signature session settings; both values are nullable and may be absent.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationCloudSignatureSessionSettingsModel
    {
        public bool? Enabled { get; set; }
        public int? DurationMinutes { get; set; }
    }
}
