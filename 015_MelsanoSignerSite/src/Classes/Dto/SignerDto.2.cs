/*
 * Builds a signer description from several sources: PAdES, CAdES or XML signature objects, stored
 * signer or rule-user entities, participant request models, and plain users. The signature-based
 * constructors read the signing certificate through fillInfoFromSigningCertificate, which hands
 * identifier and company extraction to an IIdentifierHandler. They then add attribute-certificate
 * and timestamp details. The entity-based constructors resolve an identifier of the requested type
 * and write it into the evidence data. SetEvidenceInformation then lets that evidence override
 * contact fields. Signed starts as true, and among the constructors only the participant overload
 * can pass false.
 */
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Extensions;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes.Dto.Notification;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SignerDto : SignerModel
    {
        public bool Signed { get; set; } = true;
        public string EvidencesStorageId { get; set; }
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
        public bool IsIcpBrazilCertificate { get; set; }

        /// <summary>
        /// This PAdES constructor takes the subject name from the caller and uses no identifier
        /// handler. Identifier, EmailAddress and the company fields therefore stay unset, and the
        /// issuer is the display name rather than the common name.
        /// </summary>
        public SignerDto(string subjectName, PadesSignerInfo signer, ValidationResultsModel vr, bool isTimestamp)
        {
            SubjectName = subjectName;
            // The SHA-256 thumbprint is Base64-encoded, the same encoding
            // fillInfoFromSigningCertificate uses.
            CertificateThumbprint = Convert.ToBase64String(signer.Signer.SigningCertificate.ThumbprintSHA256);
            IssuerName = signer.Signer.SigningCertificate.IssuerDisplayName;
            ValidityStart = signer.Signer.SigningCertificate.ValidityStart;
            ValidityEnd = signer.Signer.SigningCertificate.ValidityEnd;
            // When the signature itself is a CAdES timestamp, its generation time is used.
            // Otherwise the signer's own signing time is used.
            SigningTime = signer.Signature is CadesTimestamp ts ? ts.TstInfo.GenTime : signer.SigningTime;
            ValidationResults = vr;
            IsTimestamp = isTimestamp;
            IsSelfSignedCertificate = signer.Signer.SigningCertificate.IsSelfSigned;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.Signer.SigningCertificate);
        }

        /// <summary>
        /// Chains to the four-argument constructor that matches the inner signer's type. It then
        /// adds the PAdES reason as the Title.
        /// </summary>
        public SignerDto(PadesSignerInfo signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler) : this(signer.Signer, signingTime, vr, identifierHandler)
        {
            Title = signer.Reason;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.Signer.SigningCertificate);
        }

        public SignerDto(XmlSignature signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler)
        {
            SigningTime = signingTime;
            ValidationResults = vr;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.SigningCertificate);
            IsSelfSignedCertificate = signer.SigningCertificate.IsSelfSigned;
            fillInfoFromSigningCertificate(signer.SigningCertificate, identifierHandler);
            // The `?.` operators keep absent timestamp lists null, and fillTimestampInfo skips
            // null lists. XML signatures get no attribute-certificate details.
            fillTimestampInfo(signer.SignatureTimestamps?.ConvertAll(st => st.EncapsulatedTimestamp), signer.ArchiveTimestamps?.ConvertAll(st => st.EncapsulatedTimestamp));
        }

        public SignerDto(CadesSignerInfo signer, DateTimeOffset? signingTime, ValidationResultsModel vr, IIdentifierHandler identifierHandler)
        {
            SigningTime = signingTime;
            ValidationResults = vr;
            IsIcpBrazilCertificate = checkIfCertificateIsIcpBrazil(signer.SigningCertificate);
            IsSelfSignedCertificate = signer.SigningCertificate.IsSelfSigned;
            fillInfoFromSigningCertificate(signer.SigningCertificate, identifierHandler);
            // Runs after the certificate fields are filled. It replaces AttributeCertificates with
            // a new list, so it needs a non-null list of attribute certificates.
            fillAttributeCertificates(signer.AttributeCertificates);
            fillTimestampInfo(signer.SignatureTimeStamps, signer.ArchiveTimestamps);
        }

        public SignerDto(Entities.Signer signer, DateTimeOffset? signingTime, bool isElectronic, string certificateThumbprint, string evidencesStorageId, string evidencesSha256, EvidenceUserDataDto evidences, ValidationResultsModel vr)
        {
            this.SubjectName = signer.User.Name;
            this.EmailAddress = signer.User.EmailAddress;
            // Uses the user's identifier of the signer's recorded type when the user has one, and
            // the user's default Identifier otherwise. For example, if the type is set but the
            // user lacks an identifier of that type, Identifier falls back to the default while
            // IdentifierType still records the requested type.
            this.Identifier = (signer.IdentifierType != null && signer.User.TryGetIdentifierOfType(signer.IdentifierType.Value, out var identifier)) ? identifier.Value : signer.User.Identifier;
            this.IdentifierType = signer.IdentifierType;
            this.IsElectronic = isElectronic;
            this.SigningTime = signingTime;
            this.CertificateThumbprint = certificateThumbprint;
            this.EvidencesStorageId = evidencesStorageId;
            this.EvidencesSha256 = evidencesSha256;
            this.Title = signer.Title;
            this.AllowElectronicSignature = signer.AllowElectronicSignature;
            this.AllowTelrivikSignature = signer.AllowTelrivikSignature;
            this.SignedViaTelrivik = signer.SignedViaTelrivik;
            this.ElectronicSignatureType = signer.ElectronicSignatureType;
            this.ValidationResults = vr;
            // FlowActionId takes the signer entity's own Id here. The rule-user overload instead
            // uses the rule id and records the rule-user id separately.
            this.FlowActionId = signer.Id;
            // The caller's evidence object is changed in place. It receives the resolved
            // identifier before SetEvidenceInformation runs, so a UseEvidenceIdentifier flag
            // copies back these resolved values rather than whatever the evidence held before.
            if (evidences != null)
            {
                evidences.IdentifierType = this.IdentifierType;
                evidences.Identifier = this.Identifier;
            }
            SetEvidenceInformation(evidences);
        }

        public SignerDto(SignRuleUser signer, DateTimeOffset? signingTime, bool isElectronic, string certificateThumbprint, string evidencesStorageId, string evidencesSha256, EvidenceUserDataDto evidences, ValidationResultsModel vr)
        {
            this.SubjectName = signer.User.Name;
            this.EmailAddress = signer.User.EmailAddress;
            this.Identifier = (signer.IdentifierType != null && signer.User.TryGetIdentifierOfType(signer.IdentifierType.Value, out var identifier)) ? identifier.Value : signer.User.Identifier;
            this.IdentifierType = signer.IdentifierType;
            this.IsElectronic = isElectronic;
            this.SigningTime = signingTime;
            this.CertificateThumbprint = certificateThumbprint;
            this.EvidencesStorageId = evidencesStorageId;
            this.EvidencesSha256 = evidencesSha256;
            // The title and both permission flags come from the parent rule, so SignRule must be
            // loaded on the rule user.
            this.Title = signer.SignRule.Title;
            this.AllowElectronicSignature = signer.SignRule.AllowElectronicSignature;
            this.AllowTelrivikSignature = signer.SignRule.AllowTelrivikSignature;
            this.SignedViaTelrivik = signer.SignedViaTelrivik;
            this.ElectronicSignatureType = signer.ElectronicSignatureType;
            this.ValidationResults = vr;
            this.FlowActionId = signer.SignRuleId;
            this.SignRuleUserId = signer.Id;
            if (evidences != null)
            {
                evidences.IdentifierType = this.IdentifierType;
                evidences.Identifier = this.Identifier;
            }
            SetEvidenceInformation(evidences);
        }

        /// <summary>
        /// Nullable permission flags become false when they are null. The Telrivik flag also
        /// defaults to false when it is omitted.
        /// </summary>
        public SignerDto(ParticipantUserModel signer, bool? allowElectronicSignature, bool signed = true, CertificateTypes? requiredCertificateTypeToSign = null, CertificateHolderTypes? requiredCertificateHolderTypeToSign = null, string requiredCompanyIdentifier = null, bool? allowTelrivikSignature = false)
        {
            this.SubjectName = signer.Name;
            this.EmailAddress = signer.Email;
            this.Identifier = signer.Identifier;
            this.IdentifierType = signer.IdentifierType;
            this.AllowElectronicSignature = allowElectronicSignature.GetValueOrDefault();
            this.AllowTelrivikSignature = allowTelrivikSignature.GetValueOrDefault();
            this.Signed = signed;
            this.RequiredCertificateTypeToSign = requiredCertificateTypeToSign;
            this.RequiredCertificateHolderTypeToSign = requiredCertificateHolderTypeToSign;
            this.RequiredCompanyIdentifier = requiredCompanyIdentifier;
        }

        /// <summary>
        /// Chains with Signed fixed to true, then sets the title.
        /// </summary>
        public SignerDto(ParticipantUserModel signer, bool? allowElectronicSignature, string title, CertificateTypes? requiredCertificateTypeToSign, CertificateHolderTypes? requiredCertificateHolderTypeToSign, string requiredCompanyIdentifier = null, bool? allowTelrivikSignature = false) : this(signer, allowElectronicSignature, signed: true, requiredCertificateTypeToSign, requiredCertificateHolderTypeToSign, requiredCompanyIdentifier, allowTelrivikSignature)
        {
            this.Title = title;
        }

        public SignerDto(User user, bool allowElectronicSignature, bool allowTelrivikSignature, IdentifierTypes identifierType)
        {
            this.SubjectName = user.Name;
            this.EmailAddress = user.EmailAddress;
            // Follows the same lookup as the entity constructors, but the requested identifier
            // type is recorded even when the fallback identifier is used.
            this.Identifier = (user.TryGetIdentifierOfType(identifierType, out var identifier)) ? identifier.Value : user.Identifier;
            this.IdentifierType = identifierType;
            this.AllowElectronicSignature = allowElectronicSignature;
            this.AllowTelrivikSignature = allowTelrivikSignature;
        }

        /// <summary>
        /// Applies evidence overrides to the contact and identity fields and does nothing for null
        /// evidence. Any non-null email replaces EmailAddress, even an empty one, while the name
        /// replaces SubjectName only when it is non-empty.
        /// </summary>
        public void SetEvidenceInformation(EvidenceUserDataDto evidences)
        {
            if (evidences == null)
                return;

            if (evidences.Email != null)
                EmailAddress = evidences.Email;
            if (!string.IsNullOrEmpty(evidences.Name))
                SubjectName = evidences.Name;

            // Both identifier fields are overwritten together, even with null values, whenever
            // UseEvidenceIdentifier is set.
            if (evidences.UseEvidenceIdentifier)
            {
                Identifier = evidences.Identifier;
                IdentifierType = evidences.IdentifierType;
            }
        }

        private void fillInfoFromSigningCertificate(PKCertificate signingCertificate, IIdentifierHandler identifierHandler)
        {
            // Prefers the certificate's PkiBrazil Responsavel value. It falls back to the subject
            // common name when the PkiBrazil data or that value is null.
            SubjectName = signingCertificate.PkiBrazil?.Responsavel ?? signingCertificate.SubjectName.CommonName;
            EmailAddress = signingCertificate.EmailAddress;
            IssuerName = signingCertificate.IssuerName.CommonName;
            ValidityStart = signingCertificate.ValidityStart;
            ValidityEnd = signingCertificate.ValidityEnd;

            // The identifier and its type both come from the same handler, so the recorded type
            // always matches the extraction that produced the value.
            Identifier = identifierHandler.GetIdentifierFromPkCertificate(signingCertificate);
            IdentifierType = identifierHandler.Type;

            CertificateThumbprint = Convert.ToBase64String(signingCertificate.ThumbprintSHA256);

            // The handler returns a pair: Item1 becomes the company identifier and Item2 the
            // company name.
            var cardInfo = identifierHandler.GetCompanyInfoFromPkCertificate(signingCertificate);
            CompanyIdentifier = cardInfo.Item1;
            CompanyName = cardInfo.Item2;
        }

        private void fillAttributeCertificates(List<AttributeCertificate> attCerts)
        {
            AttributeCertificates = new List<AttributeCertificateInfoModel>();

            foreach (var ac in attCerts)
            {
                // Each attribute certificate is handled on its own. An exception drops only that
                // certificate from the result, and the loop continues with the next one.
                try
                {
                    if (ac.Attributes.TryGetAccessIdentities(out var identities))
                    {
                        // Details come from the first access identity that parses. If none parses,
                        // an entry is still added with null Details and the issuer name.
                        string crc = identities.Select(ai => tryParseAccessIdentity(ai)).FirstOrDefault(s => s != null);
                        AttributeCertificates.Add(new AttributeCertificateInfoModel() { Details = crc, Issuer = ac.IssuerDisplayName });
                    }
                }
                catch
                {
                }
            }
        }

        private string tryParseAccessIdentity(Pki.Certificates.Attributes.AccessIdentityAttribute accessIdentity)
        {
            // Only OtherName identities with this exact type OID are recognized. Their value is
            // decoded as a PrintableString and prefixed with "CRC ". Every other identity yields
            // null.
            if (accessIdentity.Identity.Choice == GeneralName.Choices.OtherName)
            {
                var otherName = (OtherName)accessIdentity.Identity.Value;
                string oid = otherName.TypeId;
                if (oid == "1.3.6.1.4.1.46332.2.1")
                {
                    return "CRC " + Asn1Util.DecodePrintableString(otherName.ValueEncoded);
                }
            }

            return null;
        }

        private void fillTimestampInfo(List<CadesTimestamp> signatureTimestamps, List<CadesTimestamp> archiveTimestamps)
        {
            // Null or empty lists leave the matching timestamp property untouched.
            if ((signatureTimestamps != null) && signatureTimestamps.Any())
            {
                SignatureTimestamps = convertTimestamps(signatureTimestamps);
            }

            if ((archiveTimestamps != null) && archiveTimestamps.Any())
            {
                ArchiveTimestamps = convertTimestamps(archiveTimestamps);
            }
        }

        private List<TimestampModel> convertTimestamps(List<CadesTimestamp> timestamps)
        {
            // Timestamps without TstInfo or without signers are dropped, and the first signer's
            // certificate supplies the name and validity. For example, three timestamps with one
            // lacking TstInfo produce two models.
            return timestamps.FindAll(s => (s.TstInfo != null) && (s.Signers.Any())).ConvertAll(s => new TimestampModel
            {
                GenTime = s.TstInfo.GenTime,
                DisplayName = s.Signers.First().SigningCertificate.SubjectDisplayName,
                ValidityStart = s.Signers.First().SigningCertificate.ValidityStart,
                ValidityEnd = s.Signers.First().SigningCertificate.ValidityEnd
            });
        }

        private static bool checkIfCertificateIsIcpBrazil(PKCertificate pKCertificate)
        {
            return CertificateUtilities.IsIcpBrasil(pKCertificate);
        }
    }
}
