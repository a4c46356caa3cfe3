/*
 * Bundles status flags and text hints for the machine key, logging and SDK license, plus the blob
 * storage state.
 */
namespace Melsano.TelreTo.Api.Admin
{
	public class SystemStatusModel
	{
		public bool IsOnPremises { get; set; }
		public string MachineKeyHint { get; set; }
		public bool LogConfigured { get; set; }
		public string LogConfigHint { get; set; }
		public bool SdkLicenseLoaded { get; set; }
		public string SdkLicenseInfo { get; set; }
		public string SdkLicenseError { get; set; }
		public BlobStorageState StorageState { get; set; }
	}
}
