/*
 * Base entity for certificate types issued by a certification authority, with one subclass per
 * national PKI supplying the Format. Unmapped domain properties (enums, period lists, policies,
 * offset dates) are each paired with a mapped string or UTC column whose getter and setter convert
 * on every access. Name and Code keep normalized copies in sync. EnsureEnabled guards use of a
 * disabled type, and the subscription specifier ties the type to its authority's id.
 */
using EntityTypes = Melsano.AmpliaRegNg.Api.EntityTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public abstract class CertificateType : IEntity
    {
        [Key]
        public Guid Id { get; set; }

        public Guid CertificationAuthorityId { get; set; }

        public CertificationAuthority CertificationAuthority { get; set; }

        private string name;

        [Required, MaxLength(100)]
        public string Name
        {
            get => name;

            set
            {
                // Assigning Name is the only way to change NormalizedName, whose setter is
                // private; assigning null clears both.
                name = value;

                NormalizedName = !(value is null) ? value.DbNormalize() : null;
            }
        }

        [MaxLength(100)]
        public string NormalizedName { get; private set; }

        private string code;

        [MaxLength(50)]
        public string Code
        {

            get => code;
            set
            {
                code = value;

                NormalizedCode = !(value is null) ? value.DbNormalize() : null;
            }
        }

        [MaxLength(50)]
        public string NormalizedCode { get; private set; }


        [NotMapped]
        public KeyMediaTypes KeyMediaType { get; set; }

        [Required, MaxLength(2)]
        public string KeyMediaTypeCode
        {
            get
            {
                return EnumEncoding.GetCode(KeyMediaType);
            }

            set
            {
                KeyMediaType = EnumEncoding.GetValue<KeyMediaTypes>(value);
            }
        }

        [NotMapped]
        public List<Period> ValidityOptions { get; set; }

        /// <summary>
        /// Each Period is serialized to its own string, and the column holds a JSON array of those
        /// strings. Reading parses the array and converts each string back with Period.Deserialize.
        /// A null list maps to a null column.
        /// </summary>
        public string ValidityOptionsJson
        {
            get
            {
                if (ValidityOptions == null)
                {
                    return null;
                }

                return JsonConvert.SerializeObject(ValidityOptions.Select(v => v.Serialize()));
            }

            set
            {
                ValidityOptions = value != null
                    ? JsonConvert.DeserializeObject<List<string>>(value).ConvertAll(s => Period.Deserialize(s))
                    : null;
            }
        }

        public bool CanIssueByAgentBeforeApproval { get; set; }

        public List<AllowedHolderType> AllowedHolderTypes { get; set; }

        /// <summary>
        /// Requires AllowedHolderTypes to be loaded, since a null list makes Any throw. Matches
        /// each entry's HolderTypeId against the given holder type's Id.
        /// </summary>
        public bool AllowsHolderType(HolderType holderType)
        {
            return AllowedHolderTypes.Any(ht => ht.HolderTypeId == holderType.Id);
        }

        #region Datas

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Stores the instant in UTC and reads it back with a zero offset. A CreationDate of 10:00
        /// at -03:00 is stored as 13:00 and returns as 13:00 +00:00.
        /// </summary>
        public DateTime CreationDateUtc
        {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset UpdateDate { get; set; }

        public DateTime UpdateDateUtc
        {
            get => UpdateDate.UtcDateTime;
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
        #endregion

        public bool ValidationsStepEnabled { get; set; }

        public bool BiometricsStepEnabled { get; set; }

        public bool DocumentsStepEnabled { get; set; }

        public bool NonExportableKey { get; set; }

        public bool IsDisabled { get; set; }

        /// <summary>
        /// Returns this, so callers can chain further use of the type after the check.
        /// </summary>
        public CertificateType EnsureEnabled()
        {
            if (IsDisabled)
            {
                throw new ApiException(ErrorCodes.CertificateTypeDisabled, $"Certificate type {Name} ({Id}) is disabled");
            }

            return this;
        }

        /// <summary>
        /// Built from CertificationAuthorityId, so the owning authority's id serves as the
        /// subscription.
        /// </summary>
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(CertificationAuthorityId);

        EntityTypes IEntity.EntityType => EntityTypes.CertificateType;

        #region Campos para geração de chaves e assinaturas

        /// <summary>
        /// Tamanho da chave para emissões de certificados digitais
        /// </summary>
        public int KeySize { get; set; }

        /// <summary>
        /// Indica se a emissão deve ser feita baseada em uma CSR
        /// </summary>
        public bool IssueByCsr { get; set; }

        [NotMapped]
        public List<Policy> Policies { get; set; }

        public string PoliciesJson
        {
            get => Policies is null
                ? null

                : JsonConvert.SerializeObject(Policies);

            set => Policies = value is null
                ? null

                : JsonConvert.DeserializeObject<List<Policy>>(value);
        }

        [NotMapped]
        public DigestAlgorithms? DigestAlgorithm { get; set; }

        /// <summary>
        /// Stores the enum member's name. Reading a name not defined in DigestAlgorithms makes
        /// Enum.Parse throw, while null or empty gives no algorithm.
        /// </summary>
        [MaxLength(10)]
        public string DigestAlgorithmName
        {
            get => DigestAlgorithm?.ToString();
            set => DigestAlgorithm = string.IsNullOrEmpty(value)
                                   ? null
                                   : Enum.Parse<DigestAlgorithms>(value);
        }

        /// <summary>
        /// True only when IssueByCsr is false and KeyMediaType is anything but Hardware; either a
        /// CSR issuance or a hardware medium makes it false.
        /// </summary>
        public bool RequiresAgreementSignature { get => !IssueByCsr && KeyMediaType != KeyMediaTypes.Hardware; }

        #endregion Campos para geração de chaves e assinaturas

        public bool AllowVideoConference { get; set; }

        public bool AllowVideoIdentification { get; set; }

        public bool AllowOnlineIssuance { get; set; }

        /// <summary>
        /// Abstract Format
        /// </summary>
        public abstract CertificateFormats Format { get; }

        /// <summary>
        /// Protected, so only the format-specific subclasses are instantiated.
        /// </summary>
        protected CertificateType()
        { }
    }

    /// <summary>
    /// The shape that PoliciesJson serializes with default settings: one entry per policy OID, with
    /// its statement URL and user notices.
    /// </summary>
    public class Policy
    {
        public string Oid { get; set; }

        public string StatementUrl { get; set; }

        public List<string> UserNotices { get; set; }
    }
}
