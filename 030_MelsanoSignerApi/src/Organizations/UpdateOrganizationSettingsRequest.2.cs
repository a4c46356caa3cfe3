/*
 * Settings update body, section by section: sections with images take Data types holding
 * UploadModel fields, the others reuse the read models. Unlike OrganizationSettingsModel it
 * includes CloudSignatureSession, and PrinterFriendly and ValidationStamp share one layout type.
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
		public OrganizationCloudSignatureSessionSettingsModel CloudSignatureSession { get; set; }
	}
}
