namespace Melsano.Amplia.Site.Configuration;

/// <summary>
/// Application custom health check configuration for Amplia ICP
/// </summary>
public class AppHealthCheckConfig
{
	/// <summary>
	/// Signing key identification for health check. If the key is available and active, the application is considered healthy. If the key is null or expired, the application is considered unhealthy.
	/// </summary>
	public Guid? KeyId { get; set; }
}
