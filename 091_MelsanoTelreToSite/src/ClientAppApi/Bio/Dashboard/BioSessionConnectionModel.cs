/*
 * One client connection of a bio session as shown on the dashboard: whether it was initialized,
 * its type and platform, the last heartbeat time, the IP address and any captured geolocation.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioSessionConnectionModel
    {
        public Guid Id { get; set; }
        public bool Initialized { get; set; }
        public BioSessionConnectionTypes Type { get; set; }
        public BioSessionPlatforms? Platform { get; set; }
        public DateTimeOffset? LastHeartbeat { get; set; }
        public string IPAddress { get; set; }
        public Melsano.TelreTo.Api.Geolocation.GeolocationCaptureModel GeolocationCapture { get; set; }
    }
}
