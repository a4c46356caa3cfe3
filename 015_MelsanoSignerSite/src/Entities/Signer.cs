/*
 * Signer flow action tied to one User, adding a signature field, electronic-signature settings,
 * certificate requirements, contact details and evidence references to what FlowAction holds. Enum
 * settings persist as short string codes, and the required authentication set persists as one
 * integer flags column. Each sits behind a [NotMapped] property that the mapped one converts to
 * and from. Notarization members are marked obsolete as errors, so new code cannot reference them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities {
    public class Signer: FlowAction, IUserNotifiable, IHasContactOverride {

        [MaxLength(100)]
        public string? SignatureFieldName { get; set; }

        /// <summary>
        /// E-mail of the operator acting for the user, if any.
        /// </summary>
        [MaxLength(200)]
        public string? OperatorEmail { get; set; }

        public bool IdentifierNotInformed { get; set; }

        /// <summary>
        /// True only when the identifier was not informed and the given user is this signer's user;
        /// any other user gets false even when the flag is set.
        /// </summary>
        public override bool IsIdentifierNotInformedForUser(User user) => IdentifierNotInformed && UserId == user.Id;

        /// <summary>
        /// Electronic exactly when a signature type is set; a null ElectronicSignatureTypeCode
        /// column leaves the type null and this false.
        /// </summary>
        [NotMapped] public bool IsElectronic => ElectronicSignatureType != null;

        [MaxLength(44)]
        public string? SigningCertificateThumbprint { get; set; }

        [MaxLength(44)]
        public string? SignatureHash { get; set; }

        [NotMapped] public ElectronicSignatureTypes? ElectronicSignatureType { get; set; }

        [MaxLength(3)]
        public string? ElectronicSignatureTypeCode {
            get {
                if (ElectronicSignatureType == null) return null;
                return EnumEncoding.GetCode(ElectronicSignatureType.Value);
            }
            set {
                if (value != null) ElectronicSignatureType = EnumEncoding.GetValue<ElectronicSignatureTypes>(value);
                else ElectronicSignatureType = null;
            }
        }


        /// <summary>
        /// Starts as an empty list until the flags column is loaded or it is assigned.
        /// </summary>
        [NotMapped] public IEnumerable<AuthenticationTypes> RequiredAuthenticationToSignElectronically { get; set; } = new List<AuthenticationTypes>();
        /// <summary>
        /// Count() walks the whole sequence and is true once at least one authentication type is
        /// required, so the default empty list disallows electronic signature.
        /// </summary>
        [NotMapped]
        public bool AllowElectronicSignature => RequiredAuthenticationToSignElectronically.Count() > 0;

        /// <summary>
        /// The set and the integer round-trip through EnumFlags, so assigning the column replaces
        /// the whole list rather than adding to it.
        /// </summary>
        public int RequiredAuthenticationToSignElectronicallyFlags {
            get => RequiredAuthenticationToSignElectronically.ToFlags();
            set => RequiredAuthenticationToSignElectronically = EnumFlags.ToList<AuthenticationTypes>(value);
        }

        /// <summary>
        /// Obsolete with error set to true: any reference from non-obsolete code fails to compile.
        /// </summary>
        [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", true)] public bool ShouldNotarize { get; set; }

        [NotMapped, Obsolete("Flow action specific notarization deprecated as of 2023-05-04", true)]
        public NotarizationStatus? NotarizationStatus { get; set; }

        [MaxLength(3), Obsolete("Flow action specific notarization deprecated as of 2023-05-04", true)]
        public string? NotarizationStatusCode {
            get {
                if (NotarizationStatus == null) return null;
                return EnumEncoding.GetCode(NotarizationStatus.Value);
            }

            set {
                if (value != null) NotarizationStatus = EnumEncoding.GetValue<NotarizationStatus>(value);
                else NotarizationStatus = null;
            }
        }

        [NotMapped, Obsolete("Flow action specific notarization deprecated as of 2023-05-04", true)]
        public DateTimeOffset? NotarizationDate { get; set; }

        [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", true)]
        public DateTime? NotarizationDateUtc {
            get => NotarizationDate?.UtcDateTime;
            set => NotarizationDate = value is not null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped] public CertificateTypes? RequiredCertificateType { get; set; }

        [MaxLength(3)]
        public string? RequiredCertificateTypeCode {
            get {
                if (RequiredCertificateType == null) return null;
                return EnumEncoding.GetCode(RequiredCertificateType.Value);
            }
            // Unlike ElectronicSignatureTypeCode, an empty string here also clears the value
            // instead of reaching GetValue.
            set => RequiredCertificateType = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<CertificateTypes>(value);
        }

        [NotMapped] public CertificateHolderTypes? RequiredCertificateHolderType { get; set; }

        [MaxLength(4)]
        public string? RequiredCertificateHolderTypeCode {
            get {
                if (RequiredCertificateHolderType == null) return null;
                return EnumEncoding.GetCode(RequiredCertificateHolderType.Value);
            }
            set => RequiredCertificateHolderType = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<CertificateHolderTypes>(value);
        }


        [MaxLength(50)]
        public string? RequiredCompanyIdentifier { get; set; }


        [MaxLength(250)]
        public string? NotarizationDescription { get; set; }

        public string? EvidencesStorageId { get; set; }

        [MaxLength(44)]
        public string? EvidencesSha256 { get; set; }

        [MaxLength(200)]
        public string? EmailAddress { get; set; }

        [MaxLength(25)]
        public string? Phone { get; set; }

        public Guid UserId { get; set; }

        public User User { get; set; } = null!;

        public bool ExternallySigned { get; set; }

        public bool AllowTelrivikSignature { get; set; }

        public bool SignedViaTelrivik { get; set; }

        /// <summary>
        /// Prefers this action's own NotificationLanguage and falls back to the linked User's; the
        /// result is null when neither is set or User is not loaded.
        /// </summary>
        public NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null) => NotificationLanguage ?? User?.NotificationLanguage;

        /// <summary>
        /// Returns a one-element list holding the linked User.
        /// </summary>
        public override List<User> GetUsers() => new() { User };
    }
}
