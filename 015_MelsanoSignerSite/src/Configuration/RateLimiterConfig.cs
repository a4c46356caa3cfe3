/*
 * By default 40 permits are allowed in each 1-second window.
 */
namespace Melsano.Signer.Site.Configuration;

public class RateLimiterConfig
{
	public int WindowDurationInSeconds { get; set; } = 1;
	public int PermitLimit { get; set; } = 40;
}
