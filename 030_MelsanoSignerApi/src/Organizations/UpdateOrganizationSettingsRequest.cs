/*
 * Request carrying thirteen organization settings sections. It mirrors OrganizationSettingsModel,
 * but PrinterFriendly, ValidationStamp, Mail and SignatureImage use Data types carrying
 * UploadModel logos and images instead of URLs or tickets, and it adds CloudSignatureSession,
 * which the returned settings lack. Each section is a reference and may be null.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class UpdateOrganizationSettingsRequest
    {
        public OrganizationVersionSettingsData PrinterFriendly { get; set; }
        public OrganizationMailSettingsData Mail { get; set; }
        public OrganizationReminderSettingsModel Reminder { get; set; }
        public OrganizationSignatureImageSettingsData SignatureImage { get; set; }
        public OrganizationTimestamperSettingsModel Timestamper { get; set; }
        public OrganizationElectronicSignatureSettingsModel ElectronicSignature { get; set; }
        public OrganizationVersionSettingsData ValidationStamp { get; set; }
        public OrganizationGeneralSettingsModel General { get; set; }
        public OrganizationTagsSettingsModel Tags { get; set; }
        public OrganizationRequireFolderSettingsModel RequireFolder { get; set; }
        public OrganizationSignerPositioningSettingsModel SignerPositioning { get; set; }
        public OrganizationCloudSignatureSessionSettingsModel CloudSignatureSession { get; set; }
        public OrganizationDatavalidSettingsModel Datavalid { get; set; }
    }
}
