using System;
using System.Linq;

using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// CA certificate issue request.
    /// </summary>
    [AtLeastOneProperty(nameof(Subject), nameof(SubjectName))]
    public class CACertificateSpec
    {
        /// <summary>
        /// Must be present if SubjectName is null.
        /// A structured certificate subject.
        /// </summary>
        public NameSpec2 Subject { get; set; }

        /// <summary>
        /// Must be present if Subject is null.
        /// The name of a subject for this certificate.
        /// </summary>
        public NameSpec SubjectName { get; set; }

        /// <summary>
        /// If set to true the CA will not allow any further subordinary CA certificates issues for this CA.
        /// </summary>
        public bool Final { get; set; }

        /// <summary>
        /// This CA certificate and the CRL will be valid from this point in time.
        /// All child certificates and CRLs will fall within this validity.
        /// Defaults to own certificate validity start.
        /// </summary>
        public DateTimeOffset? ValidityStart { get; set; }

        /// <summary>
        /// This CA certificate and the CRL will be valid until this point in time.
        /// All child certificates and CRLs will fall within this validity.
        /// Defaults to own certificate validity end.
        /// </summary>
        public DateTimeOffset? ValidityEnd { get; set; }
    }
}
