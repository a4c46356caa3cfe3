using System;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "FortFace" section: the FortFace server, its account and gallery, and the client
/// certificate or API key used to reach it.
/// </summary>
public class FortFaceConfig
{
	public bool Disabled { get; set; }
	public string? ServerUrl { get; set; }
	public string? ApiKey { get; set; }
	public string? AccountName { get; set; }
	public string? GalleryId { get; set; }
	public string? SdkVersion { get; set; }
	public string? PfxContent { get; set; }
	public string? PfxPath { get; set; }
	public string? PfxPassword { get; set; }
	public string? ServerCertificateThumbprint { get; set; }
	public bool DangerousAcceptAnyServerCertificate { get; set; }

	/// <summary>
	/// Configured means a server address is set.
	/// </summary>
	public bool IsConfigured() => !string.IsNullOrEmpty(ServerUrl);

	public bool IsEnabled() => !Disabled && IsConfigured();

	public FortFaceConfig CheckEnabled()
	{
		if (!IsEnabled())
		{
			throw new InvalidOperationException("FortFace is not enabled");
		}
		return this;
	}
}
