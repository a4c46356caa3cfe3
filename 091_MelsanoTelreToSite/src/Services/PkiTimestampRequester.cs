/*
 * Obtains a timestamp for a digest from one of several configured time-stamping services, retrying
 * whole passes over them. The requester list is built from TimestampConfig on first use, so
 * configuration errors surface on the first GetTimestamp call rather than at construction. Each
 * pass tries the services in configuration order and returns the first success; the retry count
 * and delay are read once in the constructor.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Service that returns timestamps for the site's operations
    /// </summary>
    public class PkiTimestampRequester : ITimestampRequester
    {
        private readonly ILogger<PkiTimestampRequester> logger;
        private readonly IOptions<TimestampConfig> timestampConfig;
        private readonly int maxRetryAttempts;
        private readonly int retryDelayInMilliseconds;

        /// <summary>
        /// Stays null until requesters is first read. If building the list throws, it stays null
        /// and the next access tries to build it again.
        /// </summary>
        private List<TimestampRequester> lazyRequesters = null;
        private List<TimestampRequester> requesters
        {
            get => lazyRequesters ??= createTimestampRequesters();
        }

        /// <summary>
        /// Timestamp that is returned from the last successful GetTimestamp() call
        /// </summary>
        public CadesTimestamp ReturnedTimestamp { get; private set; }

        public PkiTimestampRequester(
            ILogger<PkiTimestampRequester> logger,
            IOptions<TimestampConfig> timestampConfig)
        {
            this.logger = logger;
            this.timestampConfig = timestampConfig;
            this.maxRetryAttempts = timestampConfig.Value.MaxAutoRetryCount;
            this.retryDelayInMilliseconds = timestampConfig.Value.RetryDelayInMilliseconds;
        }

        /// <summary>
        /// Returns a timestamp for the given digest value
        /// <para/>
        /// If the time-stamping service fails the call will be retried according to the TimestampConfig settings
        /// either using the same timestamper that failed or a different timestamper
        /// </summary>
        /// <param name="digest">The digest for which to get a timestamp</param>
        /// <returns>A CadesTimestamp object representing the timestamp returned by the applicable time-stamping service</returns>
        /// <exception cref="TimestampException"></exception>
        public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest)
        {
            var retryAttempts = 0;
            List<TimestampException> timestampExceptions;

            // Example with MaxAutoRetryCount 3: pass 1 fails, count becomes 1, wait; pass 2 fails,
            // count 2, wait; pass 3 fails, count 3, break. That is three passes and two delays. A
            // count of 0 or 1 gives a single pass with no delay.
            do
            {
                // Reset on every pass, so the exception that is finally thrown reflects only the
                // last pass's failures.
                timestampExceptions = new();
                foreach (var requester in requesters)
                {
                    try
                    {
                        var timestamp = requester.GetTimestamp(digest);
                        ReturnedTimestamp = timestamp;
                        return timestamp;
                    }
                    catch (TimestampException ex)
                    {
                        logger.LogWarning(ex, $"Error requesting timestamp from {requester.Uri.Authority}");
                        timestampExceptions.Add(ex);
                    }
                }

                if (++retryAttempts >= maxRetryAttempts)
                {
                    break;
                }

                logger.LogInformation($"Retrying timestamp request in {retryDelayInMilliseconds}ms ({retryAttempts})");
                // Blocks the calling thread for the delay.
                Task.WaitAll(Task.Delay(retryDelayInMilliseconds));
            } while (timestampExceptions.Count > 0 && retryAttempts < maxRetryAttempts);

            // if we got here, it means all of the timestamp requests failed
            throw timestampExceptions.Count == 1 ?
                timestampExceptions.First() :
                new TimestampException("Could not get timestamp", new AggregateException(timestampExceptions));
        }

        private List<TimestampRequester> createTimestampRequesters()
        {
            // Rejects a missing config value or an empty Timestampers list, so GetTimestamp always
            // has at least one service to try.
            if (timestampConfig.Value?.Timestampers?.Any() != true)
            {
                throw new InvalidOperationException("Timestamper Config required");
            }

            var timestampRequesters = new List<TimestampRequester>();
            foreach (var timestamperConfig in timestampConfig.Value.Timestampers) 
            {
                timestampRequesters.Add(createTimestampRequester(timestamperConfig));
            }
            return timestampRequesters;
        }

        private TimestampRequester createTimestampRequester(TimestamperConfig config)
        {
            // Only absolute URLs are accepted, because requester.Uri.Authority is used when
            // logging failures.
            if (string.IsNullOrEmpty(config.Url) || !Uri.TryCreate(config.Url, UriKind.Absolute, out var uri))
            {
                throw new InvalidParameterException("Timestamper Config bad Url: "+config.Url);
            }

            if (config.AuthenticationType == TimestamperAuthenticationTypes.BasicAuthentication) 
            {
                if (string.IsNullOrEmpty(config.Username))
                {
                    throw new InvalidParameterException("Timestamper Config Username missing");
                }

                if (string.IsNullOrEmpty(config.Password))
                {
                    throw new InvalidParameterException("Timestamper Config Password missing");
                }

                return new TimestampRequester(uri, new System.Net.NetworkCredential(config.Username, config.Password));
            }
            
            if (config.AuthenticationType == TimestamperAuthenticationTypes.OAuthBearerToken)
            {
                if (string.IsNullOrEmpty(config.BearerToken))
                {
                    throw new InvalidParameterException("Timestamper Config BearerToken missing");
                }
                return new TimestampRequester(uri, config.BearerToken);
            }

            // Any authentication type other than basic or bearer token gets a requester without
            // credentials.
            return new TimestampRequester(uri);

        }
    }
}
