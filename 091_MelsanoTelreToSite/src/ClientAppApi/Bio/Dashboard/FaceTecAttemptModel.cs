/*
 * One FaceTec attempt within a session: date, success, face scan and ID scan hashes as byte
 * arrays, the server session id, a legacy raw response blob flag and a JSON storage blob version.
 */
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class FaceTecAttemptModel
    {
        public Guid Id { get; set; }
        public DateTimeOffset Date { get; set; }
        public bool HasLegacyRawResponseBlob { get; set; }
        public int JsonStorageBlobVersion { get; set; }
        public byte[] FaceScanHash { get; set; }
        public byte[] IdScanHash { get; set; }
        public bool Success { get; set; }
        public Guid? ServerSessionId { get; set; }
    }
}
