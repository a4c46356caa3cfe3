/*
 * Describes one signer for display and validation output. It is filled from one of several
 * sources: a PAdES, CAdES or XML signature (data read from the signing certificate and
 * timestamps), a stored signer or sign-rule user entity with optional evidence data, or a
 * participant model or user. Signature constructors route certificate fields through
 * fillInfoFromSigningCertificate, where an IIdentifierHandler supplies the identifier and company
 * data, and then add timestamp and attribute-certificate summaries. Entity constructors resolve
 * the identifier first, then let SetEvidenceInformation override name, email and identifier from
 * the evidences.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SignerDto : SignerModel
    {
        public string EvidencesStorageId { get; set; }
        public string SignatureFieldName { get; set; }
        public string EvidencesSha256 { get; set; }
        public string Title { get; set; }
        public Guid? FlowActionId { get; set; }
        public Guid? SignRuleUserId { get; set; }
        public bool IsSelfSignedCertificate { get; set; }
        public bool AllowElectronicSignature { get; set; }
        public bool AllowTelrivikSignature { get; set; }
        public bool SignedViaTelrivik { get; set; }
        public CertificateTypes? RequiredCertificateTypeToSign { get; set; }
        public string RequiredCompanyIdentifier { get; set; }
        public CertificateHolderTypes? RequiredCertificateHolderTypeToSign { get; set; }
        public ElectronicSignatureTypes? ElectronicSignatureType { get; set; }
        public string SubjectSocialName { get; set; }
        public string EvidenceSocialName { get; set; }
        public bool IsIcpBrazilCertificate { get; set; }
        /// <summary>
        /// Defaults to true. Only the participant-model constructors take a value for it, so every
        /// other source reports true.
        /// </summary>
        public bool Signed { get; set; } = true;

        /// <summary>
        /// Fills a signer from a PDF signature field without an identifier handler. Identifier,
        /// EmailAddress and the company fields therefore stay unset, and SubjectName comes from the
        /// caller.
        /// </summary>
        public SignerDto(string subjectName, PadesSignerInfo signer, ValidationResultsModel vr, bool isTimestamp)
        {
            SubjectName = subjectName;
            SignatureFieldName = signer.SignatureFieldName;
            // The SHA-256 thumbprint is stored Base64-encoded, the same form
            // fillInfoFromSigningCertificate produces.
            CertificateThumbprint = Convert.ToBase64String(signer.Signer.SigningCertificate.ThumbprintSHA256);
            IssuerName = signer.Signer.SigningCertificate.IssuerDisplayName;
            ValidityStart = signer.Signer.SigningCertificate.ValidityStart;
            ValidityEnd = signer.Signer.SigningCertificate.ValidityEnd;
            // When the signature object is a CadesTimestamp, the time comes from its token's
            // GenTime; otherwise the signer's SigningTime is used.
            SigningTime = (signer.Signature as CadesTimestamp) == null ? signer.SigningTime : ((CadesTimestamp)signer.Signature).TstInfo.GenTime;
            ValidationResults = vr;
            IsTimestamp = isTimestamp;

            IsSelfSignedCertificate = signer.Signer.SigningCertificate.IsSelfSigned;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.Signer.SigningCertificate);
        }

        /// <summary>
        /// Reuses the four-argument overload for the inner signer, then adds the PDF field name and
        /// uses the signature's Reason as Title.
        /// </summary>
        public SignerDto(PadesSignerInfo signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler)
            : this(signer.Signer, signingTime, vr, identifierHandler)
        {
            SignatureFieldName = signer.SignatureFieldName;
            Title = signer.Reason;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.Signer.SigningCertificate);
        }

        /// <summary>
        /// XML signatures hold their timestamps as wrappers, so the encapsulated CAdES timestamps
        /// are pulled out first. Null lists stay null and leave the timestamp properties unset.
        /// </summary>
        public SignerDto(XmlSignature signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler)
        {
            SigningTime = signingTime;
            ValidationResults = vr;

            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.SigningCertificate);
            IsSelfSignedCertificate = signer.SigningCertificate.IsSelfSigned;
            fillInfoFromSigningCertificate(signer.SigningCertificate, identifierHandler);

            fillTimestampInfo(
                signer.SignatureTimestamps?.ConvertAll(st => st.EncapsulatedTimestamp),
                signer.ArchiveTimestamps?.ConvertAll(st => st.EncapsulatedTimestamp)
            );
        }

        public SignerDto(CadesSignerInfo signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler)
        {
            SigningTime = signingTime;
            ValidationResults = vr;

            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.SigningCertificate);
            IsSelfSignedCertificate = signer.SigningCertificate.IsSelfSigned;
            fillInfoFromSigningCertificate(signer.SigningCertificate, identifierHandler);
            // Only the CAdES path reads attribute certificates.
            fillAttributeCertificates(signer.AttributeCertificates);
            fillTimestampInfo(signer.SignatureTimeStamps, signer.ArchiveTimestamps);
        }

        /// <summary>
        /// Builds a signer from a stored signer entity. Here FlowActionId takes the entity's own
        /// Id, while the sign-rule-user overload uses SignRuleId and also sets SignRuleUserId.
        /// </summary>
        public SignerDto(
            Entities.Signer signer,
            DateTimeOffset? signingTime,
            bool isElectronic,
            string certificateThumbprint,
            string evidencesStorageId,
            string evidencesSha256,
            EvidenceUserDataDto evidences,
            ValidationResultsModel vr
        )
        {
            SubjectName = signer.User.Name;
            SubjectSocialName = signer.User.SocialName;
            EmailAddress = signer.User.EmailAddress;
            Identifier = resolveIdentifier(signer.User, signer.IdentifierType, signer.IdentifierNotInformed);
            IdentifierType = signer.IdentifierType;
            IsElectronic = isElectronic;
            SigningTime = signingTime;
            CertificateThumbprint = certificateThumbprint;
            EvidencesStorageId = evidencesStorageId;
            EvidencesSha256 = evidencesSha256;
            Title = signer.Title;

            AllowElectronicSignature = signer.AllowElectronicSignature;
            AllowTelrivikSignature = signer.AllowTelrivikSignature;
            SignedViaTelrivik = signer.SignedViaTelrivik;
            ElectronicSignatureType = signer.ElectronicSignatureType;
            ValidationResults = vr;
            FlowActionId = signer.Id;

            // Writing the resolved identifier into the evidences mutates the caller's object. It
            // also means that when UseEvidenceIdentifier is set, SetEvidenceInformation reassigns
            // the values just resolved rather than ones the evidences held before.
            if (evidences != null)
            {
                evidences.IdentifierType = IdentifierType;
                evidences.Identifier = Identifier;
            }

            SetEvidenceInformation(evidences);
        }

        public SignerDto(
            Entities.SignRuleUser signer,
            DateTimeOffset? signingTime,
            bool isElectronic,
            string certificateThumbprint,
            string evidencesStorageId,
            string evidencesSha256,
            EvidenceUserDataDto evidences,
            ValidationResultsModel vr
        )
        {
            SubjectName = signer.User.Name;
            SubjectSocialName = signer.User.SocialName;
            EmailAddress = signer.User.EmailAddress;
            Identifier = resolveIdentifier(signer.User, signer.IdentifierType, signer.IdentifierNotInformed);
            IdentifierType = signer.IdentifierType;
            IsElectronic = isElectronic;
            SigningTime = signingTime;
            CertificateThumbprint = certificateThumbprint;
            EvidencesStorageId = evidencesStorageId;
            EvidencesSha256 = evidencesSha256;
            // Title and both allow flags come from the parent sign rule, so SignRule must be
            // loaded on the entity.
            Title = signer.SignRule.Title;

            AllowElectronicSignature = signer.SignRule.AllowElectronicSignature;
            AllowTelrivikSignature = signer.SignRule.AllowTelrivikSignature;
            SignedViaTelrivik = signer.SignedViaTelrivik;
            ElectronicSignatureType = signer.ElectronicSignatureType;
            ValidationResults = vr;
            FlowActionId = signer.SignRuleId;
            SignRuleUserId = signer.Id;

            if (evidences != null)
            {
                evidences.IdentifierType = IdentifierType;
                evidences.Identifier = Identifier;
            }

            SetEvidenceInformation(evidences);
        }


        /// <summary>
        /// Copies a participant from an API model with no signature data. Both allow flags treat
        /// null as false, and allowTelrivikSignature is false when omitted.
        /// </summary>
        public SignerDto(ParticipantUserModel signer, bool? allowElectronicSignature, bool signed = true,
            CertificateTypes? requiredCertificateTypeToSign = null,
            CertificateHolderTypes? requiredCertificateHolderTypeToSign = null,
            string requiredCompanyIdentifier = null,
            bool? allowTelrivikSignature = false)
        {
            SubjectName = signer.Name;
            SubjectSocialName = signer.SocialName;
            EmailAddress = signer.Email;
            Identifier = signer.Identifier;
            IdentifierType = signer.IdentifierType;
            AllowElectronicSignature = allowElectronicSignature ?? false;
            AllowTelrivikSignature = allowTelrivikSignature ?? false;
            Signed = signed;
            RequiredCertificateTypeToSign = requiredCertificateTypeToSign;
            RequiredCertificateHolderTypeToSign = requiredCertificateHolderTypeToSign;
            RequiredCompanyIdentifier = requiredCompanyIdentifier;
        }

        /// <summary>
        /// Constructor to flow action signers
        /// </summary>
        public SignerDto(ParticipantUserModel signer, bool? allowElectronicSignature, string title,
            CertificateTypes? requiredCertificateTypeToSign,
            CertificateHolderTypes? requiredCertificateHolderTypeToSign,
            string requiredCompanyIdentifier = null,
            bool? allowTelrivikSignature = false) : this(signer, allowElectronicSignature, true,
            requiredCertificateTypeToSign, requiredCertificateHolderTypeToSign, requiredCompanyIdentifier, allowTelrivikSignature)
        {
            Title = title;
        }

        /// <summary>
        /// A signer of a flow action being created (the flow action's user and signing rules, as
        /// the sign rule's constructor reads them).
        /// </summary>
        public SignerDto(Melsano.Signer.Api.FlowActions.FlowActionCreateModel flowAction) : this(flowAction.User, flowAction.AllowElectronicSignature, flowAction.Title,
            flowAction.RequiredCertificateTypeToSign,
            flowAction.RequiredCertificateHolderTypeToSign ?? (flowAction.RequireCompanyCertificate.GetValueOrDefault() ? CertificateHolderTypes.Company : null),
            flowAction.RequiredCompanyIdentifier, flowAction.AllowTelrivikSignature)
        {
        }

        /// <summary>
        /// Uses the user's identifier of the requested type when one exists, otherwise the user's
        /// default Identifier. IdentifierType always reports the requested type, even on that
        /// fallback.
        /// </summary>
        public SignerDto(User user, bool allowElectronicSignature, bool allowTelrivikSignature, IdentifierTypes identifierType)
        {
            SubjectName = user.Name;
            SubjectSocialName = user.SocialName;
            EmailAddress = user.EmailAddress;
            var identifier = user.TryGetIdentifierOfType(identifierType, out var userIdentifier) ? userIdentifier.Value : user.Identifier;
            Identifier = identifier;
            IdentifierType = identifierType;
            AllowElectronicSignature = allowElectronicSignature;
            AllowTelrivikSignature = allowTelrivikSignature;
        }

        /// <summary>
        /// Chooses the identifier shown for a stored signer. With a type set, it returns the user's
        /// identifier of that type, or the default Identifier if the user has none. With no type,
        /// it returns null when identifierNotInformed is true and the default otherwise. For
        /// example, a type that is set but missing gives the default, not null.
        /// </summary>
        private static string resolveIdentifier(
            User user,
            IdentifierTypes? identifierType,
            bool identifierNotInformed
        )
        {
            if (identifierType.HasValue)
            {
                if (!user.TryGetIdentifierOfType(identifierType.Value, out var userIdentifier))
                {
                    return user.Identifier;
                }

                return userIdentifier.Value;
            }

            if (identifierNotInformed)
            {
                return null;
            }

            return user.Identifier;
        }

        /// <summary>
        /// Applies evidence data over the values already set; a null argument changes nothing.
        /// </summary>
        public void SetEvidenceInformation(
            EvidenceUserDataDto evidences
        )
        {
            if (evidences == null)
            {
                return;
            }

            // Email is tested only for null, so an empty string still replaces the address. Name,
            // by contrast, must be non-empty to replace the subject name.
            if (evidences.Email != null)
            {
                EmailAddress = evidences.Email;
            }

            if (!string.IsNullOrEmpty(evidences.Name))
            {
                SubjectName = evidences.Name;
                // EvidenceSocialName is set only together with a non-empty name, and may itself be
                // null.
                EvidenceSocialName = evidences.SocialName;
            }

            if (evidences.UseEvidenceIdentifier)
            {
                Identifier = evidences.Identifier;
                IdentifierType = evidences.IdentifierType;
            }
        }

        /// <summary>
        /// Copies display fields from the certificate. SubjectName prefers the PkiBrazil
        /// Responsavel field and falls back to the subject common name when that is null.
        /// </summary>
        private void fillInfoFromSigningCertificate(PKCertificate signingCertificate, IIdentifierHandler identifierHandler)
        {
            SubjectName = signingCertificate.PkiBrazil?.Responsavel ?? signingCertificate.SubjectName.CommonName;
            EmailAddress = signingCertificate.EmailAddress;
            IssuerName = signingCertificate.IssuerName.CommonName;
            ValidityStart = signingCertificate.ValidityStart;
            ValidityEnd = signingCertificate.ValidityEnd;
            // Both the identifier and its type come from the handler, so the handler passed in
            // decides which identifier kind the signer reports.
            Identifier = identifierHandler.GetIdentifierFromPkCertificate(signingCertificate);
            IdentifierType = identifierHandler.Type;
            CertificateThumbprint = Convert.ToBase64String(signingCertificate.ThumbprintSHA256);

            var (companyIdentifier, companyName) = identifierHandler.GetCompanyInfoFromPkCertificate(signingCertificate);
            CompanyIdentifier = companyIdentifier;
            CompanyName = companyName;
        }

        /// <summary>
        /// Replaces AttributeCertificates with a new list holding one entry per attribute
        /// certificate that carries access identities. Details is the first identity
        /// tryParseAccessIdentity recognizes, or null if there is none, and the entry is still
        /// added.
        /// </summary>
        private void fillAttributeCertificates(List<AttributeCertificate> attCerts)
        {
            AttributeCertificates = new List<Melsano.Signer.Api.Certificates.AttributeCertificateInfoModel>();

            foreach (var attCert in attCerts)
            {
                // An exception from any certificate is caught by the empty catch below, so that
                // certificate gets no entry and the loop continues with the rest.
                try
                {
                    if (attCert.Attributes.TryGetAccessIdentities(out var accessIdentities))
                    {
                        var details = accessIdentities
                            .Select(ai =>
                            {
                                return tryParseAccessIdentity(ai);
                            })
                            .Where(s => s != null)
                            .FirstOrDefault();
                        AttributeCertificates.Add(new Melsano.Signer.Api.Certificates.AttributeCertificateInfoModel()
                        {
                            Details = details,
                            Issuer = attCert.IssuerDisplayName
                        });
                    }
                }
                catch
                {
                    //empty intentionally
                }
            }
        }

        /// <summary>
        /// Recognizes only an OtherName identity with the one type id compared below, returning its
        /// value decoded as a PrintableString behind a fixed prefix. Every other identity gives
        /// null.
        /// </summary>
        private string tryParseAccessIdentity(Pki.Certificates.Attributes.AccessIdentityAttribute accessIdentity)
        {
            if (accessIdentity.Identity.Choice == GeneralName.Choices.OtherName)
            {
                var otherName = (OtherName)accessIdentity.Identity.Value;
                var otherNameType = otherName.TypeId;

                if (otherNameType == "1.3.6.1.4.1.46332.2.1")
                {
                    return "CRC " + Pki.Asn1.Asn1Util.DecodePrintableString(otherName.ValueEncoded);
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty list leaves the matching property untouched instead of setting it to an
        /// empty list.
        /// </summary>
        private void fillTimestampInfo(List<CadesTimestamp> signatureTimestamps, List<CadesTimestamp> archiveTimestamps)
        {
            if (signatureTimestamps != null && signatureTimestamps.Any())
            {
                SignatureTimestamps = convertTimestamps(signatureTimestamps);
            }

            if (archiveTimestamps != null && archiveTimestamps.Any())
            {
                ArchiveTimestamps = convertTimestamps(archiveTimestamps);
            }
        }

        /// <summary>
        /// Drops timestamps without token info or signers, so the result can be empty even for
        /// non-empty input. Each kept timestamp is described by its first signer's certificate.
        /// </summary>
        private List<TimestampModel> convertTimestamps(List<CadesTimestamp> timestamps)
        {
            return timestamps
                .FindAll(s => s.TstInfo != null && s.Signers.Any())
                .ConvertAll(s => new TimestampModel()
                {
                    GenTime = s.TstInfo.GenTime,
                    DisplayName = s.Signers.First().SigningCertificate.SubjectDisplayName,
                    ValidityStart = s.Signers.First().SigningCertificate.ValidityStart,
                    ValidityEnd = s.Signers.First().SigningCertificate.ValidityEnd
                });
        }

        /// <summary>
        /// Delegates the ICP-Brasil check to CertificateUtilities; only the signature-based
        /// constructors call it.
        /// </summary>
        private static bool checkIfCertificateIsIcpBrazil(PKCertificate pKCertificate)
        {
            return CertificateUtilities.IsIcpBrasil(pKCertificate);
        }
    }
}
