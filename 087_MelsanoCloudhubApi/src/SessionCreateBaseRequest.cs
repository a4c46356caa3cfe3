/*
 * Shared fields for session creation requests: identifier, session type, redirect target,
 * lifetime, custom state and discovery flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Cloudhub.Api
{
    public class SessionCreateBaseRequest
    {
        public string? Identifier { get; set; }
        public TrustServiceSessionTypes? Type { get; set; }

        /// <summary>
        /// Only RedirectUri is marked Required, so it fails data-annotation validation when
        /// missing.
        /// </summary>
        [Required]
        public string RedirectUri { get; set; }

        public int? LifetimeInSeconds { get; set; }
        public string? CustomState { get; set; }
        public bool? Discover { get; set; }
    }
}
