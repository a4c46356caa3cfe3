/*
 * Builds and caches one Amazon S3 client per provider name, choosing credentials and service
 * settings from the options passed in. GetOrCreate first turns on SDK logging through the logger
 * factory (once that succeeds), then returns the cached client for the name or builds one. A
 * cached client keeps the options of its first call.
 */
using System;
using System.Collections.Concurrent;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.BlobStorage.AwsS3
{
    internal class AmazonS3ClientFactory
    {
        private readonly ILoggerFactory loggerFactory;
        private bool loggingConfigured;

        /// <summary>
        /// Keyed by provider name; concurrent first calls may run the builder more than once, but
        /// only one client is stored and returned per name.
        /// </summary>
        private readonly ConcurrentDictionary<string, IAmazonS3> clientsDictionary = new ConcurrentDictionary<string, IAmazonS3>();
        private readonly object loggingConfigMutex = new object();

        public AmazonS3ClientFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory;
        }

        public IAmazonS3 GetOrCreate(string name, AwsS3BlobStorageOptions options)
        {
            configureLogging(options);

            return clientsDictionary.GetOrAdd(name, _ => getOrAddClient(options));
        }

        private IAmazonS3 getOrAddClient(AwsS3BlobStorageOptions options)
        {
            var credentials = getCredentials(options);
            var clientConfig = getClientConfig(options);

            return new AmazonS3Client(credentials, clientConfig);
        }

        private void configureLogging(AwsS3BlobStorageOptions options)
        {
            // Checked outside and again inside the lock so racing threads call
            // ConfigureAWSSDKLogging once; calls with logging disabled leave the flag unset, so a
            // later enabled call still applies it.
            if (loggingConfigured || !options.EnableSdkLogging) return;
          
            // use double-checked lock to ensure options are read & applied once (or until error).
            lock (loggingConfigMutex)
            {
                if (loggingConfigured || !options.EnableSdkLogging) return;

                loggerFactory.ConfigureAWSSDKLogging();
                loggingConfigured = true;
            }
        }

        private AmazonS3Config getClientConfig(AwsS3BlobStorageOptions options)
        {
            AmazonS3Config cfg;

            // Endpoint wins over Region; path-style defaults to true with an Endpoint and false
            // with only a Region, and an explicit ForcePathStyle overrides either.
            if (!string.IsNullOrEmpty(options.Endpoint))
            {
                cfg = new AmazonS3Config
                {
                    ServiceURL = options.Endpoint,
                    ForcePathStyle = options.ForcePathStyle ?? true
                };
            }
            else if (!string.IsNullOrEmpty(options.Region))
            {
                cfg = new AmazonS3Config
                {
                    RegionEndpoint = RegionEndpoint.GetBySystemName(options.Region),
                    ForcePathStyle = options.ForcePathStyle ?? false
                };
            }
            else
            {
                throw new InvalidOperationException("Either the Region or Endpoint must be configured");
            }

            // Null values leave the SDK defaults in place.
            if (options.LogResponse.HasValue) cfg.LogResponse = options.LogResponse.Value;
            if (options.LogMetrics.HasValue) cfg.LogMetrics = options.LogMetrics.Value;

            return cfg;
        }

        /// <summary>
        /// Order matters: web identity from environment variables, then a named instance profile
        /// role, then an access key pair only when both parts are non-empty; otherwise null.
        /// </summary>
        private AWSCredentials getCredentials(AwsS3BlobStorageOptions options)
        {
            if (options.AssumeRoleWithWebIdentity)
            {
                return AssumeRoleWithWebIdentityCredentials.FromEnvironmentVariables();
            }

            if (!string.IsNullOrEmpty(options.InstanceProfileRole))
            {
                return new InstanceProfileAWSCredentials(options.InstanceProfileRole);
            }

            if (!string.IsNullOrEmpty(options.AccessKey) && !string.IsNullOrEmpty(options.SecretKey))
            {
                return new BasicAWSCredentials(options.AccessKey, options.SecretKey);
            }

            return null;
        }
    }
}
