using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Settings
{
    /// <summary>
    /// Order settings; the two confirmation deadlines use different units, minutes and days.
    /// </summary>
    public class OrderConfigModel
    {
        /// <summary>
        /// Configuração do prazo mínimo (em minutos) após a liberação do pedido e
        /// o envio da confirmação por e-mail.
        /// </summary>
        public long MinConfirmationDeadline { get; set; }

        /// <summary>
        /// Configuração do prazo máximo (em dias) após a liberação do pedido e
        /// o envio da confirmação por e-mail.
        /// </summary>
        public long MaxConfirmationDeadline { get; set; }

        /// <summary>
        /// Formatos de certificados disponíveis
        /// </summary>
        public List<Amplia.Api.CertificateFormats> CertificateFormats { get; set; }
 
        /// <summary>
        /// Habilitado a criação de pedidos pelo titular
        /// </summary>
        public bool AllowUserCreateOrder { get; set; }
 
        /// <summary>
        /// Tamanho da senha de retirada
        /// </summary>
        public int IssuePasswordLength { get; set; }

        /// <summary>
        /// Url de retirada de cada tipo de keyMedia - sendo o Saf + NoMedia = ICP-Brasil
        /// </summary>
        public Dictionary<KeyMediaTypes, string> IssueUrls { get; set; }

        /// <summary>
        /// Pendency, decline and revocation reasons offered to agents.
        /// </summary>
        public List<OrderPendencyReasons> PendencyReasons { get; set; }

        public List<OrderDeclineReasons> DeclineReasons { get; set; }

        public List<OrderRevocationReasons> RevocationReasons { get; set; }

        public bool PublicSearchEnabled { get; set; }

        /// <summary>
        /// Allowed holder file types.
        /// </summary>
        public List<string> HolderFileTypes { get; set; }

        /// <summary>
        /// Sets when holder confirmation is required.
        /// </summary>
        public ConfirmationRequirementModes ConfirmationRequirementMode { get; set; }

        /// <summary>
        /// Indicates whether RFB query possible and non-null.
        /// </summary>
        public bool RfbQueryEnabled { get; set;}

        public bool ValidationStepEnabled { get; set; }

        /// <summary>
        /// Indicates whether certificate can be issued by agents before order approval.
        /// </summary>
        public bool IssueBeforeApprovalEnabled { get; set; }

        /// <summary>
        /// SaleNumberRequired matters only when SaleNumberEnabled is set.
        /// </summary>
        public bool SaleNumberEnabled { get; set; }

        public bool SaleNumberRequired { get; set; }

        public bool CustomNumbersEnabled { get; set; }

        public List<HolderFileType.ExtraHolderFileType> ExtraHolderFileTypes { get; set; }

        /// <summary>
        /// Biometric collection type and the per-key delivery method descriptions.
        /// </summary>
        public BiometricCollectionTypes BiometricCollectionType { get; set; }

        public string DeliveryMethodDescriptionForIssueKey1 { get; set; }

        public string DeliveryMethodDescriptionForIssueKey2 { get; set; }

        public bool LivenessEnabled { get; set; }

        public FieldModes BrazilIdentificationFieldMode { get; set; }

        /// <summary>
        /// Further feature switches for validation, confirmation and key issuance.
        /// </summary>
        public bool EnableValidationReverseGeolocation { get; set; }
        public bool EnableConfirmationUpdateDocuments { get; set; }
        public bool DisableIssueKey1 { get; set; }
    }
}
