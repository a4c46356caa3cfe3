/*
 * Read-side summary of a certificate type. It holds its identity, format, key media and size, step
 * and issuance switches, creation date, owning certification authority, validity periods and
 * optional per-country and SSL parameter blocks. The detailed model extends it with policies and
 * holder types.
 */
using Melsano.Amplia.Api;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public CertificateFormats Format { get; set; }

        public string Code { get; set; }

        public KeyMediaTypes KeyMediaType { get; set; }

        public bool CanIssueByAgentBeforeApproval { get; set; }

        public bool IsDisabled { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public bool ValidationsStepEnabled { get; set; }

        public bool BiometricsStepEnabled { get; set; }

        public bool DocumentsStepEnabled { get; set; }

        public bool NonExportableKey { get; set; }

        public ParaguayCertificateTypeParameters ParaguayParameters { get; set; }

        public BrazilCertificateTypeParameters BrazilParameters { get; set; }

        public CaboVerdeCertificateTypeParameters CaboVerdeParameters { get; set; }

        public SslCertificateTypeParameters SslParameters { get; set; }

        public int KeySize { get; set; }

        public bool IssueByCsr { get; set; }

        /// <summary>
        /// Unlike the other switches, CanFillFromCsr has no counterpart in the base request.
        /// </summary>
        public bool CanFillFromCsr { get; set; }

        public Guid CertificationAuthorityId { get; set; }

        public bool AllowVideoConference { get; set; }

        public bool AllowVideoIdentification { get; set; }

        /// <summary>
        /// Validity periods come back as PeriodModel, while requests send PeriodData.
        /// </summary>
        public List<PeriodModel> ValidityOptions { get; set; }
        public bool AllowOnlineIssuance { get; set; }
    }
}
