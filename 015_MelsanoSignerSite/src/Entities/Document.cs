using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// Entidade que representa um documento a ser assinado
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Shared limit for Name, so callers can validate or truncate against the same value the
        /// column uses.
        /// </summary>
        public const int NameMaxLength = 200;

        /// <summary>
        /// Identificador
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Nome
        /// </summary>
        [Required]
        [MaxLength(NameMaxLength)]
        public string Name { get; set; }

        /// <summary>
        /// Chave de referência
        /// </summary>
        [Required]
        [MaxLength(40)]
        public string Key { get; set; }

        /// <summary>
        /// Nome do arquivo
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Filename { get; set; }

        /// <summary>
        /// Tamanho do arquivo
        /// </summary>
        [Required]
        public long FileSize { get; set; }

        /// <summary>
        /// Mime-type do arquivo
        /// </summary>
        [Required]
        [MaxLength(255)]
        public string MimeType { get; set; }

        /// <summary>
        /// ChecksumMd5
        /// </summary>
        [Required]
        [MaxLength(40)]
        public string ChecksumMd5 { get; set; }

        /// <summary>
        /// Identificador do conteúdo do documento armazenado
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string FileStorageId { get; set; }

        /// <summary>
        /// Indicador se o arquivo está marcado para exclusão
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Participants may act through an operator (OperatorEmail of the flow action).
        /// </summary>
        public bool AllowOperators { get; set; }

        /// <summary>
        /// Signatures were found in the uploaded file before the flow started.
        /// </summary>
        public bool HasDetectedPreExistingSignatures { get; set; }

        /// <summary>
        /// A paused document takes no flow actions until it is resumed (PauseAsync sets its status to Paused).
        /// </summary>
        [NotMapped]
        public bool IsPaused => Status == DocumentStatus.Paused;

        /// <summary>
        /// Document value of the signer positioning toggle; null falls back to the organization.
        /// </summary>
        public bool? SignerPositioningEnabled { get; set; }

        [NotMapped]
        public AutomaticSignaturePositioningModes? AutomaticSignaturePositioning { get; set; }

        [MaxLength(4)]
        public string AutomaticSignaturePositioningCode
        {
            get => AutomaticSignaturePositioning.HasValue ? EnumEncoding.GetCode(AutomaticSignaturePositioning.Value) : null;
            set => AutomaticSignaturePositioning = value != null ? EnumEncoding.GetValue<AutomaticSignaturePositioningModes>(value) : null;
        }

        /// <summary>
        /// The signature sheet appended to the document (its first page and how many pages it has); null
        /// when the document has none.
        /// </summary>
        public int? SignatureSheetFirstPage { get; set; }

        public int? SignatureSheetPageCount { get; set; }

        /// <summary>
        /// Tipo de documento (cartório/ARPEN/Outros)
        /// </summary>
        [NotMapped]
        public DocumentTypes? Type { get; set; }

        /// <summary>
        /// Persisted form of Type. A null Type is stored as a null column, and every code
        /// EnumEncoding returns must fit in 3 characters.
        /// </summary>
        [MaxLength(3)]
        public string? TypeCode
        {
            get => Type.HasValue ? EnumEncoding.GetCode(Type.Value) : null;
            // Any non-null stored value is decoded through EnumEncoding, so a code it cannot map
            // fails here on load rather than becoming null.
            set => Type = value is not null ? EnumEncoding.GetValue<DocumentTypes>(value) : null;
        }

        /// <summary>
        /// Indica que esse documento faz parte de um fluxo externo (por exemplo no Docusign)
        /// </summary>
        public bool HasExternalFlow { get; set; }

        /// <summary>
        /// Data de criação
        /// </summary>
        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Data de criação (somente UTC)
        /// </summary>
        public DateTime CreationDateUtc
        {
            // Only the UTC instant is stored. For example, 10:00 at -03:00 is saved as 13:00, and
            // the original offset is not kept.
            get => CreationDate.UtcDateTime;
            // The stored value is always read as UTC, whatever its DateTime.Kind. A Local-kind
            // value whose local offset is not zero makes the DateTimeOffset constructor throw.
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// Última atualização
        /// </summary>
        [NotMapped]
        public DateTimeOffset UpdateDate { get; set; }

        /// <summary>
        /// Última atualização (somente UTC)
        /// </summary>
        public DateTime UpdateDateUtc
        {
            // Same UTC-only rule as CreationDateUtc: the offset of UpdateDate is dropped when
            // saved.
            get => UpdateDate.UtcDateTime;
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// Informa um tipo de notarização que foi solicitado durante o processamento do Documento
        /// </summary>
        [NotMapped]
        public NotaryTypes? NotaryType { get; set; }

        /// <summary>
        /// Persisted form of NotaryType. A null NotaryType is stored as null, and codes must fit in
        /// 10 characters.
        /// </summary>
        [MaxLength(10)]
        public string? NotaryTypeCode
        {
            get => NotaryType.HasValue ? EnumEncoding.GetCode(NotaryType.Value) : null;
            set => NotaryType = value is not null ? EnumEncoding.GetValue<NotaryTypes>(value) : null;
        }

        /// <summary>
        /// Estado
        /// </summary>
        [NotMapped]
        public DocumentStatus Status { get; set; } = DocumentStatus.Created;

        /// <summary>
        /// Required, non-null column. A new document starts as Created, so this always has a code
        /// to write even if Status was never set.
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string StatusCode
        {
            get => EnumEncoding.GetCode(Status);
            // Assigning this on load replaces the Created default with the stored status.
            set => Status = EnumEncoding.GetValue<DocumentStatus>(value);
        }

        /// <summary>
        /// Indica se o fluxo foi concluído e o documento assinado
        /// </summary>
        [NotMapped]
        public bool IsConcluded => Status == DocumentStatus.Completed;

        /// <summary>
        /// Indica se o documento foi cancelado
        /// </summary>
        [NotMapped]
        public bool IsCanceled => Status == DocumentStatus.Canceled;

        /// <summary>
        /// Indica se o fluxo foi concluído e o documento assinado
        /// </summary>
        [NotMapped]
        public bool IsFlowConcluded => IsConcluded || Status == DocumentStatus.Surrogated;

        /// <summary>
        /// Indica se o documento foi recusado assinar o documento
        /// </summary>
        [NotMapped]
        public bool IsRefused => Status == DocumentStatus.Refused;

        /// <summary>
        /// Número de páginas extras para notarizar
        /// </summary>
        public int? NumberOfExtraPagesToNotarize { get; set; }

        /// <summary>
        /// Indica se esse documento foi escaneado
        /// </summary>
        public bool IsScanned { get; set; }

        /// <summary>
        /// Indica se esse documento faz parte de um envelope
        /// </summary>
        public bool IsEnvelope { get; set; }

        /// <summary>
        /// Indica se esse documento força a utilização de assinatura CADES em vez de utilizar ds de acordo com a conta
        /// </summary>
        public bool ForceCadesSignature { get; set; }

        /// <summary>
        /// Non-nullable key, so every document row carries a SignedDocument reference, unlike
        /// FolderId.
        /// </summary>
        public Guid SignedDocumentId { get; set; }

        public SignedDocument SignedDocument { get; set; }

        /// <summary>
        /// Nullable, so a document may exist outside any folder.
        /// </summary>
        public Guid? FolderId { get; set; }

        public Folder Folder { get; set; }

        /// <summary>
        /// The folder a deleted document was in (a restore puts it back there).
        /// </summary>
        public Guid? DeletedFromFolderId { get; set; }

        /// <summary>
        /// Usuário que criou esse documento
        /// </summary>
        public Guid CreatedById { get; set; }

        public Agent CreatedBy { get; set; }

        /// <summary>
        /// Observadores
        /// </summary>
        public List<Observer> Observers { get; set; } = [];

        /// <summary>
        /// Notificações geradas
        /// </summary>
        public List<Notification> Notifications { get; set; } = [];

        /// <summary>
        /// Assinantes
        /// </summary>
        public List<DocumentUser> DocumentUsers { get; set; } = [];

        /// <summary>
        /// Ações realizadas sobre esse documento
        /// </summary>
        public List<FlowAction> FlowActions { get; set; } = [];

        /// <summary>
        /// Referência para os arquivos que fazem parte desse documento
        /// </summary>
        public List<DocumentFile>? Files { get; set; }

        /// <summary>
        /// Anexos 
        /// </summary>
        public List<Attachment>? Attachments { get; set; }

        /// <summary>
        /// Referência para as marcas do documento
        /// </summary>
        public List<DocumentMark>? DocumentMarks { get; set; }

        /// <summary>
        /// Referência a Subconta
        /// </summary>
        public Guid SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        /// <summary>
        /// Built fresh from SubscriptionId on every read. It is not stored, and it follows any
        /// later change to SubscriptionId.
        /// </summary>
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

        /// <summary>
        /// Descrição do documento
        /// </summary>
        [MaxLength(600)]
        public string? Description { get; set; }

        /// <summary>
        /// Identificador do json que armazena os emails para notificar que um documento foi finalizado
        /// </summary>
        [MaxLength(200)]
        public string? NotifiedEmailsJsonStorageId { get; set; }

        /// <summary>
        /// Motivo da atualização do status
        /// </summary>
        [MaxLength(500)]
        public string? StatusUpdateReason { get; set; }

        /// <summary>
        /// identificador do usuário que realizou atualização do status
        /// </summary>
        public Guid? StatusUpdatedById { get; set; }

        public Agent StatusUpdatedBy { get; set; }

        /// <summary>
        /// Indica se o documento está expirado.
        /// </summary>
        [NotMapped]
        public bool IsExpired => Status switch
        {
            DocumentStatus.Expired => true,
            _ => ExpirationDate != null && DateTimeOffset.Now > ExpirationDate && !IsConcluded && !IsCanceled
        };

        /// <summary>
        /// Data em que o documento está expirado, e não é possível prosseguir com assinaturas.
        /// </summary>
        [NotMapped]
        public DateTimeOffset? ExpirationDate { get; set; }

        /// <summary>
        /// Data em que o documento está expirado, e não é possível prosseguir com assinaturas. Somente UTC
        /// </summary>
        public DateTime? ExpirationDateUtc
        {
            // Null stays null, meaning the document has no expiry. Otherwise only the UTC instant
            // is stored.
            get => ExpirationDate?.UtcDateTime;
            // The stored value is read back as UTC with a zero offset, so IsExpired compares
            // instants and not local wall times.
            set => ExpirationDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
        }

        /// <summary>
        /// Id do job de expirar documento
        /// </summary>
        [MaxLength(200)]
        public string ExpireDocumentJobId { get; set; }

        /// <summary>
        /// Tags do documento
        /// </summary>
        public List<DocumentTag> DocumentTags { get; set; }

        /// <summary>
        /// The groups the document is in (the document's side of DocumentGroupDocument).
        /// </summary>
        public List<DocumentGroupDocument> DocumentGroups { get; set; }

        /// <summary>
        /// Indica se documento foi atualizado recentemente
        /// </summary>
        public int Version { get; set; } = 1;

        /// <summary>
        /// Not nullable. If it is never assigned, it holds the enum's default value, and that
        /// value's code is what gets written.
        /// </summary>
        [NotMapped]
        public SignatureTypes SignatureType { get; set; }

        /// <summary>
        /// Required column of at most 4 characters. Every SignatureTypes code must fit.
        /// </summary>
        [Required]
        [MaxLength(4)]
        public string SignatureTypeCode
        {
            // Always encodes the current SignatureType, including the default when none was set.
            get => EnumEncoding.GetCode(SignatureType);
            set => SignatureType = EnumEncoding.GetValue<SignatureTypes>(value);
        }

        /// <summary>
        /// Identificador do principal
        /// </summary>
        public Guid? SecurityContextId { get; set; }

        /// <summary>
        /// Indica se o documento foi assinado com o timestamp do Cartório Brasil
        /// </summary>
        public bool? TimestampEnabled { get; set; }

        public SecurityContext SecurityContext { get; set; }

        /// <summary>
        /// Hash do resultado no documento
        /// </summary>
        [MaxLength(44)]
        public string SignatureHash { get; set; }

        /// <summary>
        /// Referência para o template que deu início ao documento
        /// </summary>
        public Guid? TemplateId { get; set; }

        public Template Template { get; set; }

        /// <summary>
        /// Applied template field values
        /// </summary>
        public List<TemplateFieldValue> TemplateFieldValues { get; set; }

        public bool DisableNotifications { get; set; }

        /// <summary>
        /// Null means no access validation type was chosen. It is persisted only through
        /// AccessValidationTypeCode.
        /// </summary>
        [NotMapped] public DocumentAccessValidationType? AccessValidationType { get; set; }

        /// <summary>
        /// The column allows 4 characters here, one more than the 3 used by the type and notary
        /// codes.
        /// </summary>
        [MaxLength(4)]
        public string? AccessValidationTypeCode
        {
            get => AccessValidationType.HasValue ? EnumEncoding.GetCode(AccessValidationType.Value) : null;
            // A null column leaves AccessValidationType null. Any other stored code is decoded and
            // must map to a known value.
            set => AccessValidationType = value is not null ? EnumEncoding.GetValue<DocumentAccessValidationType>(value) : null;
        }
    }
}
