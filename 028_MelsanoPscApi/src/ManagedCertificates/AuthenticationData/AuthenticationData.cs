/*
 * Base for certificate-use authentication: a required PinOrPuk value, IsPuk flagging which kind it
 * is, and an optional lifetime given as a TimeSpan or in seconds.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates.AuthenticationData
{
    public abstract class AuthenticationData
    {
        [Required]
        public string PinOrPuk { get; set; }

        public bool IsPuk { get; set; }

        public TimeSpan? Lifetime { get; set; }

        public long? LifetimeSeconds { get; set; }
    }
}
