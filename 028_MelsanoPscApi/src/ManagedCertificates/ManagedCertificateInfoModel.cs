/*
 * Reports a managed certificate's state: two ids, a phone hint, and for each of SMS, PIN and PUK a
 * lock flag with a nullable unlock time, plus whether the key is deleted. Each flag and its time
 * are separate properties, so nothing here keeps them consistent.
 */
using System;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ManagedCertificateInfoModel
    {
        public Guid CertificateId { get; set; }

        public Guid ManagedCertificateId { get; set; }

        public string PhoneHint { get; set; }

        public bool IsSmsLocked { get; set; }

        public DateTimeOffset? SmsUnlocksOn { get; set; }

        public bool IsPinLocked { get; set; }
        
        public DateTimeOffset? PinUnlocksOn { get; set; }

        public bool IsPukLocked { get; set; }

        public DateTimeOffset? PukUnlocksOn { get; set; }

        public bool IsKeyDeleted { get; set; }
    }
}
