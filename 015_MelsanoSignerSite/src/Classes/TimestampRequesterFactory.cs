/*
 * Builds timestamp requesters from the bound TimestamperConfig. Create picks either the
 * bearer-token constructor or the user-name-and-password one, then wraps the result in a private
 * decorator that repeats failed requests. The decorator forwards each GetTimestamp call, sleeps
 * between failed attempts and gives up after the configured number of attempts.
 */
using Melsano.Pki;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// The timestamp requesters of the site's timestamper (Timestamper settings: its URL with a bearer token, or with a
/// user name and password), each request tried up to MaxAutoRetryCount times, RetryDelayInMilliseconds apart.
/// </summary>
public class TimestampRequesterFactory : ITimestampRequesterFactory
{
    private readonly IOptions<TimestamperConfig> timestamperConfig;

    public TimestampRequesterFactory(IOptions<TimestamperConfig> timestamperConfig)
    {
        this.timestamperConfig = timestamperConfig;
    }

    public ITimestampRequester Create()
    {
        var config = timestamperConfig.Value;
        // Any Type other than BearerToken falls back to user name and password.
        var requester = config.Type == TimestamperTypes.BearerToken
            ? new TimestampRequester(config.Url, config.BearerToken)
            : new TimestampRequester(config.Url, config.Username, config.Password);
        // Math.Max raises a zero or negative MaxAutoRetryCount to one attempt, so the request is
        // always made at least once.
        return new RetryingTimestampRequester(requester, Math.Max(1, config.MaxAutoRetryCount), config.RetryDelayInMilliseconds);
    }

    private class RetryingTimestampRequester : ITimestampRequester
    {
        private readonly ITimestampRequester requester;
        private readonly int attempts;
        private readonly int delayInMilliseconds;

        public RetryingTimestampRequester(ITimestampRequester requester, int attempts, int delayInMilliseconds)
        {
            this.requester = requester;
            this.attempts = attempts;
            this.delayInMilliseconds = delayInMilliseconds;
        }

        public Melsano.Pki.Cades.CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest)
        {
            // With 3 attempts and a 500 ms delay, failures on attempts 1 and 2 each sleep 500 ms.
            // A failure on attempt 3 fails the catch filter, and the TimestampException propagates
            // unchanged. Other exception types are never retried.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return requester.GetTimestamp(digest);
                }
                catch (TimestampException) when (attempt < attempts)
                {
                    // Blocks the calling thread for the whole delay.
                    Thread.Sleep(delayInMilliseconds);
                }
            }
        }
    }
}
