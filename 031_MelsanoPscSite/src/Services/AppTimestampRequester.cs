/*
 * Gets a CAdES timestamp for a digest by trying each configured timestamper in config order and
 * returning the first success, which is also kept in ReturnedTimestamp. If every timestamper
 * fails, the whole list is tried again after a fixed delay, blocking the calling thread.
 * MaxAutoRetryCount is the total number of passes, not the number of extra retries. Requesters are
 * built lazily from TimestampConfig, so a missing or invalid timestamper entry shows up as an
 * exception on the first GetTimestamp call rather than at construction.
 */
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Services
{
    public class AppTimestampRequester : ITimestampRequester
    {
        /// <summary>
        /// Updated only on success, so a failed call leaves the previous timestamp in place.
        /// </summary>
        public CadesTimestamp ReturnedTimestamp { get; private set; }

        private readonly ILogger<AppTimestampRequester> logger;
        private readonly IOptions<TimestampConfig> timestampConfig;
        /// <summary>
        /// Counts passes over the requester list; see the pre-increment check in GetTimestamp.
        /// </summary>
        private readonly int maxRetryAttempts;
        private readonly int retryDelayInMilliseconds;

        /// <summary>
        /// Filled on first access of requesters. If building throws, the field stays null and the
        /// next access builds again.
        /// </summary>
        private List<TimestampRequester> lazyRequesters;
        private List<TimestampRequester> requesters => lazyRequesters ?? (lazyRequesters = createTimestampRequesters());

        public AppTimestampRequester(ILogger<AppTimestampRequester> logger, IOptions<TimestampConfig> timestampConfig)
        {
            this.logger = logger;
            this.timestampConfig = timestampConfig;
            this.maxRetryAttempts = timestampConfig.Value.MaxAutoRetryCount;
            this.retryDelayInMilliseconds = timestampConfig.Value.RetryDelayInMilliseconds;
        }

        /// <summary>
        /// Example: with two timestampers and MaxAutoRetryCount 3, up to six requests are made,
        /// with two delays between the three passes. Only TimestampException is caught, so any
        /// other exception escapes at once.
        /// </summary>
        public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest)
        {
            int retryAttempt = 0;
            List<TimestampException> exceptions;

            while (true)
            {
                // A new list is made on each pass, so the final throw reports only the last pass's
                // failures.
                exceptions = new List<TimestampException>();
                foreach (var requester in requesters)
                {
                    try
                    {
                        var timestamp = requester.GetTimestamp(digest);
                        ReturnedTimestamp = timestamp;
                        return timestamp;
                    }
                    catch (TimestampException e)
                    {
                        // Requesters are built one per configured timestamper, in config order.
                        logger.LogWarning(e, "Error requesting timestamp from " + new Uri(timestampConfig.Value.Timestampers.ElementAt(requesters.IndexOf(requester)).Url).Authority);
                        exceptions.Add(e);
                    }
                }
                // Pre-increment: with MaxAutoRetryCount 1, 0 or negative, the loop ends after the
                // first pass with no delay.
                if (++retryAttempt >= maxRetryAttempts)
                {
                    break;
                }
                logger.LogInformation($"Retrying timestamp request in {retryDelayInMilliseconds}ms ({retryAttempt})");
                // Waits synchronously, holding the calling thread for the whole delay.
                Task.WaitAll(Task.Delay(retryDelayInMilliseconds));
            }
            // A single failure is rethrown as it is. Several failures are wrapped in an
            // AggregateException inside a new TimestampException.
            throw exceptions.Count == 1 ? exceptions.First() : new TimestampException("Could not get timestamp", new AggregateException(exceptions));
        }

        private List<TimestampRequester> createTimestampRequesters()
        {
            // A null config value, a null Timestampers list and an empty list all fail here,
            // before any requester is built.
            if (timestampConfig.Value?.Timestampers?.Any() != true)
            {
                throw new InvalidOperationException("Timestamper Config required");
            }

            var result = new List<TimestampRequester>();

            foreach (var config in timestampConfig.Value.Timestampers)
            {
                result.Add(createTimestampRequester(config));
            }

            return result;
        }

        private TimestampRequester createTimestampRequester(TimestamperConfig config)
        {
            // Empty or relative URLs are rejected. The parsed absolute Uri is what the requester
            // receives.
            if (string.IsNullOrEmpty(config.Url) || !Uri.TryCreate(config.Url, UriKind.Absolute, out var uri))
            {
                throw new InvalidParameterException("Timestamper Config bad Url: " + config.Url);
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
            else if (config.AuthenticationType == TimestamperAuthenticationTypes.OAuthBearerToken)
            {
                if (string.IsNullOrEmpty(config.BearerToken))
                {
                    throw new InvalidParameterException("Timestamper Config BearerToken missing");
                }
                return new TimestampRequester(uri, config.BearerToken);
            }

            // Any other authentication type gives a requester with no credentials.
            return new TimestampRequester(uri);
        }
    }
}
