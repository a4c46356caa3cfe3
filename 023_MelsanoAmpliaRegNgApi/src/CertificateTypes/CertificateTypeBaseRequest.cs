/*
 * Input shared by certificate type requests: name, key media, validity options, step and issuance
 * switches, per-country and SSL parameter blocks, key size, up to ten policies and an optional
 * digest algorithm. Each parameter block is an optional nested object, and the read-side summary
 * exposes the same settings through separate classes.
 */
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeBaseRequest
    {
        [MaxLength(100)]
        [Required]
        public string Name { get; set; }

        [RequiredNonDefault]
        public KeyMediaTypes KeyMediaType { get; set; }

        /// <summary>
        /// Required only rejects null, so an empty list of validity options still passes.
        /// </summary>
        [Required]
        public List<PeriodData> ValidityOptions { get; set; }

        public bool CanIssueByAgentBeforeApproval { get; set; }

        public bool ValidationsStepEnabled { get; set; }

        public bool BiometricsStepEnabled { get; set; }

        public bool DocumentsStepEnabled { get; set; }

        public bool NonExportableKey { get; set; }

        public bool AllowOnlineIssuance { get; set; }

        public List<Guid> AllowedHolderTypes { get; set; }

        public CertificateTypeBrazilParametersData BrazilParameters { get; set; }

        public CertificateTypeParaguayParametersData ParaguayParameters { get; set; }

        public CertificateTypeCaboVerdeParametersData CaboVerdeParameters { get; set; }

        public CertificateTypeSslParametersData SslParameters { get; set; }

        [MaxLength(50)]
        public string Code { get; set; }

        public int KeySize { get; set; }

        /// <summary>
        /// MaxLength on a list counts entries, so eleven policies fail while a null list passes.
        /// </summary>
        [MaxLength(10)]
        public List<PolicyData> Policies { get; set; }

        public bool IssueByCsr { get; set; }

        public DigestAlgorithms? DigestAlgorithm { get; set; }

        public bool AllowVideoConference { get;set; }

        public bool AllowVideoIdentification { get; set; }
    }
}
