namespace Melsano.GerenciaNet.Client;

/// <summary>
/// GerenciaNet Options
/// </summary>
public class GerenciaNetOptions
{
	/// <summary>
	/// Indicates if integration is disabled
	/// </summary>
	public bool Disabled { get; set; }

	/// <summary>
	/// GerenciaNet Client Id
	/// </summary>
	public string? ClientId { get; set; }

	/// <summary>
	/// GerenciaNet Client Secret
	/// </summary>
	public string? ClientSecret { get; set; }

	/// <summary>
	/// GerenciaNet certificate data as a Base64 encoded string
	/// </summary>
	/// <remarks>
	/// This data will be used to create a <see cref="System.Security.Cryptography.X509Certificates.X509Certificate2" /> instance.
	/// </remarks>
	public string? CertificateBase64 { get; set; }

	/// <summary>
	/// Password for the client certificate
	/// </summary>
	public string? CertificatePassword { get; set; }

	/// <summary>
	/// PIX key configured in GerenciaNet
	/// </summary>
	public string? PixKey { get; set; }

	/// <summary>
	/// GerenciaNet API endpoint
	/// </summary>
	public string Endpoint { get; set; } = "https://api-pix.gerencianet.com.br";
}

/// <summary>
/// IsConfigured requires endpoint, certificate, client id and secret; PixKey is optional and only
/// needed when a charge has no key.
/// </summary>
static class GerenciaNetOptionsExtensions
{
	public static bool IsConfigured(this GerenciaNetOptions options)
	{
		return !string.IsNullOrEmpty(options.Endpoint)
			&& !string.IsNullOrEmpty(options.CertificateBase64)
			&& !string.IsNullOrEmpty(options.ClientId)
			&& !string.IsNullOrEmpty(options.ClientSecret);
	}

	public static GerenciaNetOptions CheckEnabled(this GerenciaNetOptions options)
	{
		// The Disabled check comes first, so a disabled integration reports that even when its
		// settings are incomplete.
		if (options.Disabled)
		{
			throw new InvalidOperationException($"GerenciaNet integration is disabled");
		}

		if (!options.IsConfigured())
		{
			throw new InvalidOperationException($"GerenciaNet integration is not configured");
		}

		return options;
	}
}
