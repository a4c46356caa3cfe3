/*
 * Request and response shapes for security contexts. The input carries a name, extra arbitrators,
 * trusted roots to add as uploads or delete by string, an optional timestamp tier and a revocation
 * flag. The full model adds trusted-root summaries to the base model. A result pairs a success
 * flag with an optional failure and model.
 */
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.SecurityContext
{
    public class SecurityContextData2
    {
        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [Required]
        public StandardArbitratorsModel AdditionalStandardArbitrators { get; set; }

        public List<UploadModel> TrustedRootsToAdd { get; set; }

        public List<string> TrustedRootsToDelete { get; set; }

        public Guid? TimestampTierId { get; set; }

        public bool IgnoreRevocationStatusUnknown { get; set; }
    }

    public class SecurityContextFullModel : SecurityContextModel
    {
        public List<CertificateSummary> TrustedRoots { get; set; }

        public Guid? TimestampTierId { get; set; }

        public bool IgnoreRevocationStatusUnknown { get; set; }
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no failure.
    /// </summary>
    public enum SecurityContextOperationFailures
    {
        NameTaken = 1,
        BadCertificate = 2,
        CertificateIsNotRoot = 3,
        TrustedRootAlreadyAdded = 4
    }

    public class SecurityContextOperationResult
    {
        public bool Success { get; set; }

        public SecurityContextOperationFailures? Failure { get; set; }

        public SecurityContextFullModel Model { get; set; }
    }
}
