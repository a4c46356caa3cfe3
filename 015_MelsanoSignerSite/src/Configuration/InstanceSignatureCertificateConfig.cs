/*
 * Points to an encrypted certificate blob and its password, with cache recheck intervals in
 * seconds.
 */
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Configuration;

public class InstanceSignatureCertificateConfig
{
	[AutoEncrypt]
	public string BlobName { get; set; }

	[AutoEncrypt]
	public string Password { get; set; }

	public BlobStorageFolders BlobFolder { get; set; } = BlobStorageFolders.Certificates;
	
	// Cache 
	public int CacheRecheckIntervalInSeconds { get; set; } = 600;
	public int UnusableRecheckDelayInSeconds { get; set; } = 60;
}

public static class InstanceSignatureCertificateConfigExtensions
{
	/// <summary>
	/// Enabled depends only on BlobName being non-empty. Password is not checked.
	/// </summary>
	public static bool IsEnabled(this InstanceSignatureCertificateConfig config)
		=> !string.IsNullOrEmpty(config.BlobName);
}
