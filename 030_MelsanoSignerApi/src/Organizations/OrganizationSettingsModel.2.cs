/*
 * Groups the organization settings in read form, ten sections in all. Image-bearing sections use
 * model types with a URL or LogoTicket instead of uploads, PrinterFriendly and ValidationStamp
 * share one layout type, and there is no CloudSignatureSession section.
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
	}
}
