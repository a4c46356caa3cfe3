using System.Threading.RateLimiting;
using Microsoft.AspNetCore.RateLimiting;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// The site's rate limit policies, named by the [EnableRateLimiting] attributes of its controllers.
/// </summary>
public static class SignerRateLimiterPolicies
{
	public const string FixedRequestsWindowPerIP = "FixedRequestsWindowPerIP";

	/// <summary>
	/// FixedRequestsWindowPerIP: each client address gets PermitLimit requests per window of
	/// WindowDurationInSeconds; requests past the limit are rejected, not queued.
	/// </summary>
	public static void AddPolicies(RateLimiterOptions options, RateLimiterConfig config)
	{
		options.AddPolicy(FixedRequestsWindowPerIP, context => RateLimitPartition.GetFixedWindowLimiter(
			context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
			_ => new FixedWindowRateLimiterOptions
			{
				PermitLimit = config.PermitLimit,
				Window = TimeSpan.FromSeconds(config.WindowDurationInSeconds),
				QueueLimit = 0,
			}));
	}
}
