using System;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    /// <summary>
    /// Issuing authority, stored as a kind of Subscription. Cnpj allows at most 14 characters, so
    /// it must be saved in its standardized 14-digit form without punctuation. LegalRepresentantId
    /// is a non-nullable Guid, so every authority must reference a legal representative.
    /// AuditOrganizationId may be null, and nothing here ties it to DeviceAuditEnabled. For the
    /// logo, only the blob id, file name and MIME type are kept.
    /// </summary>
    public abstract class Authority : Subscription
    {
        /// <summary>
        /// CNPJ padronizado da autoridade
        /// </summary>
        [Required, MaxLength(14)]
        public string Cnpj { get; set; }

        /// <summary>
        /// Link para renovação de certificado
        /// </summary>
        [MaxLength(300)]
        public string CertificateRenewalLink { get; set; }

        /// <summary>
        /// Link para emissão online
        /// </summary>
        [MaxLength(300)]
        public string OnlineEmissionLink { get; set; }

        /// <summary>
        /// Link para emissão cloud
        /// </summary>
        [MaxLength(300)]
        public string CloudEmissionLink { get; set; }

        /// <summary>
        /// Link para o site da autoridade
        /// </summary>
        [MaxLength(300)]
        public string SiteLink { get; set; }

        /// <summary>
        /// Link para revogação
        /// </summary>
        [MaxLength(300)]
        public string RevocationLink { get; set; }

        /// <summary>
        /// Link para repositório
        /// </summary>
        [MaxLength(300)]
        public string RepositoryLink { get; set; }

        /// <summary>
        /// Número do processo
        /// </summary>
        [Required, MaxLength(20)]
        public string ProcessNumber { get; set; }

        /// <summary>
        /// Identificador do representante legal
        /// </summary>
        public Guid LegalRepresentantId { get; set; }

        /// <summary>
        /// Representante legal ativo
        /// </summary>
        public LegalRepresentant LegalRepresentant { get; set; }

        /// <summary>
        /// Indica se a auditoria de dispositivos está ativa
        /// </summary>
        public bool DeviceAuditEnabled { get; set; }

        /// <summary>
        /// Identificador da organização do SAF Audit que irá receber os registros de auditoria
        /// </summary>
        public Guid? AuditOrganizationId { get; set; }

        /// <summary>
        /// Identificador do blob do logotipo.
        /// O logotipo é armazenado junto com os dados do assinante para facilitar o acesso rápido, sem necessidade de I/O com o blob storage
        /// </summary>
        public Guid? LogoStorageId { get; set; }

        /// <summary>
        /// Nome do arquivo do logotipo
        /// </summary>
        [MaxLength(200)]
        public string LogoName { get; set; }

        /// <summary>
        /// Tipo mime do arquivo do logotipo
        /// </summary>
        [MaxLength(255)]
        public string LogoMimeType { get; set; }
    }
}
