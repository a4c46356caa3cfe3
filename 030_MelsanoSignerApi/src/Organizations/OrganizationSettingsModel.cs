/*
 * Groups twelve organization settings sections as returned. PrinterFriendly and ValidationStamp
 * share OrganizationVersionSettingsModel, so both expose the same layout fields and logo ticket.
 * Sections use output shapes such as OrganizationMailSettingsModel with a LogoUrl, whereas
 * UpdateOrganizationSettingsRequest takes Data types with uploads and adds a CloudSignatureSession
 * section absent here.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationSettingsModel
    {
        public OrganizationVersionSettingsModel PrinterFriendly { get; set; }
        public OrganizationMailSettingsModel Mail { get; set; }
        public OrganizationReminderSettingsModel Reminder { get; set; }
        public OrganizationSignatureImageSettingsModel SignatureImage { get; set; }
        public OrganizationTimestamperSettingsModel Timestamper { get; set; }
        public OrganizationElectronicSignatureSettingsModel ElectronicSignature { get; set; }
        public OrganizationVersionSettingsModel ValidationStamp { get; set; }
        public OrganizationGeneralSettingsModel General { get; set; }
        public OrganizationTagsSettingsModel Tags { get; set; }
        public OrganizationRequireFolderSettingsModel RequireFolder { get; set; }
        public OrganizationSignerPositioningSettingsModel SignerPositioning { get; set; }
        public OrganizationDatavalidSettingsModel Datavalid { get; set; }
    }
}
