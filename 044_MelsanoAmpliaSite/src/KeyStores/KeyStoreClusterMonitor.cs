using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Api.KeyStores;
using System.Linq;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Implementation of key store cluster monitor
    /// </summary>
    public class KeyStoreClusterMonitor : IKeyStoreClusterMonitor
    {
        private readonly IKeyStoreConfigurationProvider configurationProvider;
        private readonly ILogger<KeyStoreClusterMonitor> logger;
        private readonly IHostApplicationLifetime hostApplicationLifetime;
        private readonly IServiceProvider serviceProvider;

        // state of key store clusters and their nodes
        private readonly Dictionary<string, ClusterState> clusterStates = new Dictionary<string, ClusterState>(StringComparer.OrdinalIgnoreCase);

        // tasks that monitor nodes
        private readonly List<Task> monitorTasks = new List<Task>();


        /// <summary>
        /// Creates a new instance of key store cluster monitor
        /// </summary>
        /// <param name="configurationProvider">The key store configuration provider</param>
        /// <param name="logger">The logger</param>
        /// <param name="hostApplicationLifetime">The host application lifetime</param>
        /// <param name="serviceProvider">The service provider</param>
        public KeyStoreClusterMonitor(IKeyStoreConfigurationProvider configurationProvider, ILogger<KeyStoreClusterMonitor> logger,
            IHostApplicationLifetime hostApplicationLifetime, IServiceProvider serviceProvider)
        {
            this.configurationProvider = configurationProvider;
            this.logger = logger;
            this.hostApplicationLifetime = hostApplicationLifetime;
            this.serviceProvider = serviceProvider;
        }


        /// <summary>
        /// Initializes the state of key store clusters, according to the configuration.
        /// This method should be called from a singleton initializer.
        /// </summary>
        public void Initialize()
        {
            // initialize state for key store clusters
            foreach (var ksName in configurationProvider.GetKeyStoreNames())
            {
                // get the key store configuration
                var keyStoreConfig = configurationProvider.GetKeyStoreConfiguration(ksName);

                // handle configured key store cluster
                if (keyStoreConfig.IsCluster)
                {
                    // get the cluster node configurations
                    var nodeConfigs = configurationProvider.GetKeyStoreClusterNodeConfigurations(ksName);

                    // create state
                    var clusterState = new ClusterState(keyStoreConfig, nodeConfigs);

                    // add to the collection
                    clusterStates.Add(ksName, clusterState);

                    // only monitor if health check is enabled
                    if (keyStoreConfig.HealthCheckType != null)
                    {
                        // start monitors for each node
                        foreach (var node in clusterState.Nodes)
                        {
                            // start a task to monitor the key store node asynchronously
                            monitorTasks.Add(Task.Run(() => monitorNodeAsync(clusterState, node, hostApplicationLifetime.ApplicationStopping)));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the configuration of the key store cluster node to use.
        /// </summary>
        /// <param name="clusterName">The key store cluster name</param>
        /// <returns>The configuration of the key store cluster node to use</returns>
        public KeyStoreConfig GetNextNodeConfig(string clusterName)
        {
            // get the cluster and index state
            if (!clusterStates.TryGetValue(clusterName, out var cluster))
            {
                // The dictionary is filled only in Initialize and compares names
                // case-insensitively. A non-cluster key store name also ends up here.
                throw new ArgumentException($"Unknown key store cluster: '{clusterName}'");
            }

            // make sure cluster has nodes
            if (!cluster.Nodes.Any())
            {
                // A cluster with zero node configurations would otherwise fail on a modulo by zero
                // below.
                throw new Exception($"Key store '{clusterName}' is configured as a cluster but has no node configurations");
            }

            // get the healthy nodes
            var nodes = new List<NodeState>(cluster.Nodes.Where(ns => ns.IsHealthy));

            // make sure we have healthy nodes
            if (!nodes.Any())
            {
                // if there are no healthy nodes, use any of the unhealthy nodes
                logger.LogWarning(EventIds.UsingUnhealthyKeyStoreClusterNode, "Key store cluster '{ClusterName}' has no healthy nodes, using one of the unhealthy nodes", clusterName);
                // Falling back to every node means callers still get a node when all checks fail,
                // rather than an exception. The pick is still spread over the nodes in turn.
                nodes = new List<NodeState>(cluster.Nodes);
            }

            // get the index of the node to use
            var nodeIndex = (int)(cluster.GetNextNodeIndex() % nodes.Count);

            var node = nodes[nodeIndex];
            logger.LogInformation("Using key store cluster '{ClusterName}' node '{ClusterNode}' (isHealthy: {IsHealthy})",
                clusterName, node.Config.ClusterNode, node.IsHealthy);

            return node.Config;
        }


        /// <summary>
        /// Monitors the state of a key store cluster node
        /// </summary>
        /// <param name="cluster">The cluster state</param>
        /// <param name="node">The node state</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>A task to be awaited</returns>
        private async Task monitorNodeAsync(ClusterState cluster, NodeState node, CancellationToken ct)
        {
            // This outer catch logs instead of faulting the task, because the monitor tasks are
            // never awaited.
            try
            {
                // Node names come from ClusterNode, which may be null for a misconfigured node.
                logger.LogInformation(EventIds.KeyStoreClusterNodeMonitorStarted,
                    "Key store cluster '{ClusterName}' node '{ClusterNode}' monitor started",
                    cluster.Config.Name, node.Config.ClusterNode);

                // Cancellation from the delay or the check is expected at shutdown and ends the
                // loop quietly. Any other escaping exception reaches the outer handler.
                try
                {
                    // monitoring loop
                    while (!ct.IsCancellationRequested)
                    {
                        try
                        {
                            // check node
                            await checkNodeAsync(cluster, node, ct);

                            logger.LogDebug("Health check of key store cluster '{ClusterName}' node '{ClusterNode}' succeeded",
                                cluster.Config.Name, node.Config.ClusterNode);

                            // Update returns true only on a change of state. The log therefore
                            // fires once per transition, not on every successful poll.
                            if (node.Update(true, out var uptime))
                            {
                                // log this event
                                logger.LogWarning(EventIds.KeyStoreClusterNodeUp,
                                    "Key store cluster '{ClusterName}' node '{ClusterNode}' is now UP after a downtime of {Downtime}",
                                    cluster.Config.Name, node.Config.ClusterNode, uptime);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogDebug(ex,
                                "Health check of key store cluster '{ClusterName}' node '{ClusterNode}' failed",
                                cluster.Config.Name, node.Config.ClusterNode);

                            // Any exception from the check counts as a failure, including
                            // cancellation during shutdown. That can mark a node down just before
                            // the loop exits.
                            if (node.Update(false, out var downtime))
                            {
                                // log this event
                                logger.LogWarning(EventIds.KeyStoreClusterNodeDown, ex,
                                    "Key store cluster '{ClusterName}' node '{ClusterNode}' is now DOWN after an uptime of {Uptime}",
                                    cluster.Config.Name, node.Config.ClusterNode, downtime);
                            }
                        }

                        // wait for the next polling interval
                        await Task.Delay(cluster.Config.HealthCheckInterval, ct);
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // cancelled
                }

                logger.LogInformation(EventIds.KeyStoreClusterNodeMonitorStopped,
                    "Key store cluster '{ClusterName}' node '{ClusterNode}' monitor stopped",
                    cluster.Config.Name, node.Config.ClusterNode);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Key store cluster '{ClusterName}' node '{ClusterNode}' monitor crashed!",
                    cluster.Config.Name, node.Config.ClusterNode);
            }
        }


        /// <summary>
        /// Checks a specific node of a key store cluster
        /// </summary>
        /// <param name="cluster">The cluster state</param>
        /// <param name="node">The node state</param>
        /// <param name="ct">Cancellation token</param>
        private async Task checkNodeAsync(ClusterState cluster, NodeState node, CancellationToken ct)
        {
            // get the health check key parameters
            var healthCheckKeyParams = KeyStoreParameters.DecodeJson(cluster.Config.HealthCheckKeyParametersJson);

            // get the key store handler
            var ks = serviceProvider.GetKeyStore(cluster.Config.Type);

            // initialize with the node configuration
            ks.Initialize(node.Config);

            // connect to it
            using (var csp = await ks.ConnectRootAsync())
            {
                // HealthCheckType is non-null here because monitors start only when it is set in
                // Initialize.
                switch (cluster.Config.HealthCheckType!.Value)
                {
                    // check if can sign a hash
                    case KeyStoreHealthCheckTypes.SignHash:
                        var digestAlgorithm = CryptoUtil.DefaultDigestAlgorithm;
                        // A fresh random digest on each check means the signature is actually
                        // computed rather than repeated.
                        var digest = digestAlgorithm.ComputeHash(Guid.NewGuid().ToByteArray());
                        await csp.SignHashAsync(healthCheckKeyParams, digest, digestAlgorithm.HashAlgorithmName, null, ct);
                        break;

                    // check if can retrieve key information
                    case KeyStoreHealthCheckTypes.GetKeyInfo:
                        await csp.GetKeyInfoAsync(healthCheckKeyParams);
                        break;
                }
            }
        }


        /// <summary>
        /// Gets the current state of key store clusters and their nodes.
        /// </summary>
        /// <returns>List of <see cref="KeyStoreClusterModel"/></returns>
        public List<KeyStoreClusterModel> GetClusterStates()
        {
            // This builds a snapshot. IsHealthy and the durations are read now and do not track
            // later changes.
            return clusterStates.Select(cs => new KeyStoreClusterModel
            {
                Name = cs.Key,
                Nodes = cs.Value.Nodes.ConvertAll(n => new KeyStoreClusterNodeModel
                {
                    Name = n.Config.ClusterNode,
                    IsHealthy = n.IsHealthy,
                    CurrentStatusDuration = n.CurrentStatusDuration
                })
            }).ToList();
        }


        /// <summary>
        /// State of a key store cluster
        /// </summary>
        private class ClusterState
        {
            public readonly KeyStoreConfig Config;
            public readonly List<NodeState> Nodes;

            /// <summary>
            /// Read and written only through Interlocked, so several request threads can share one
            /// cluster state.
            /// </summary>
            private long nodeIndex = -1;


            /// <summary>
            /// Creates a new state for a key store cluster
            /// </summary>
            /// <param name="clusterConfig">The cluster configuration</param>
            /// <param name="nodeConfigs">The cluster node configurations</param>
            public ClusterState(KeyStoreConfig clusterConfig, List<KeyStoreConfig> nodeConfigs)
            {
                this.Config = clusterConfig;
                this.Nodes = nodeConfigs.ConvertAll(nc => new NodeState(nc));
            }


            /// <summary>
            /// Gets the next node index (even if overflows)
            /// </summary>
            public long GetNextNodeIndex()
            {
                // The counter starts at -1, so the first call returns 0. Interlocked keeps
                // concurrent callers from getting the same value. After long.MaxValue it wraps to
                // negative, and the modulo in the caller then gives a negative index.
                return Interlocked.Increment(ref nodeIndex);
            }
        }


        /// <summary>
        /// State of a key store cluster node
        /// </summary>
        private class NodeState
        {
            /// <summary>
            /// The configuration of the key store node
            /// </summary>
            public KeyStoreConfig Config { get; private set; }

            /// <summary>
            /// Indicates if the node is healthy
            /// </summary>
            public bool IsHealthy { get; private set; }

            /// <summary>
            /// Local time is used for both ends of the subtraction, so durations stay consistent.
            /// </summary>
            private DateTimeOffset lastUpdate;


            /// <summary>
            /// Creates a new instance of cluster node
            /// </summary>
            /// <param name="config">The node configuration</param>
            public NodeState(KeyStoreConfig config)
            {
                this.Config = config;
                // Nodes start out healthy, so they are used before their first check completes.
                this.IsHealthy = true;
                lastUpdate = DateTimeOffset.Now;
            }


            /// <summary>
            /// Updates the health state of the node
            /// </summary>
            /// <param name="isHealthy">Indicates if the node is healthy</param>
            /// <param name="previousStatusDuration">Outputs the duration of the previous node status</param>
            /// <returns>True if node status changed</returns>
            public bool Update(bool isHealthy, out TimeSpan previousStatusDuration)
            {
                // ignore if no change
                if (isHealthy == this.IsHealthy)
                {
                    // Without a change the duration is meaningless, so it is left at its default.
                    previousStatusDuration = default;
                    return false;
                }

                // calculate status duration and update new state
                previousStatusDuration = CurrentStatusDuration;
                this.IsHealthy = isHealthy;
                this.lastUpdate = DateTimeOffset.Now;

                // signal change
                return true;
            }


            /// <summary>
            /// Gets the duration of the current status of the node
            /// </summary>
            public TimeSpan CurrentStatusDuration => DateTimeOffset.Now - lastUpdate;
        }
    }
}
