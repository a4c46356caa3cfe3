/*
 * Dashboard view of one FaceTec session: its type, start and success dates, transaction id,
 * attempts, and client and SDK details captured for it, such as app and installation ids, IP
 * address, SDK versions, platform, device model and user agent.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class FaceTecSessionModel
    {
        public Guid Id { get; set; }
        public Guid? TransactionId { get; set; }
        public DateTimeOffset DateStarted { get; set; }
        public DateTimeOffset? DateSucceeded { get; set; }
        public List<FaceTecAttemptModel> Attempts { get; set; }
        public FaceTecSessionTypes Type { get; set; }
        public Guid? ParentId { get; set; }
        public bool MigratedFromMongo { get; set; }
        public string AppId { get; set; }
        public string InstallationId { get; set; }
        public string ClientIpAddress { get; set; }
        public string DeviceSdkVersion { get; set; }
        public string CoreServerSdkVersion { get; set; }
        public string CustomServerSdkVersion { get; set; }
        public string Platform { get; set; }
        public string DeviceModel { get; set; }
        public string UserAgent { get; set; }
        /// <summary>
        /// A flag on the session itself, separate from the per-attempt IdScanHash.
        /// </summary>
        public bool HasIdScan { get; set; }
    }
}
