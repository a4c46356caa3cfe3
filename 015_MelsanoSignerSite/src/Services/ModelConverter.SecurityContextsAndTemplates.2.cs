/*
 * Converts stored entities (document tags, blocked recipients, security contexts, templates and
 * their fields, attachment results, CSC certificates and signed hashes) into the API models, JSON
 * shapes and DTOs the signer site returns. Security contexts and templates each have a private
 * filler that copies the common fields, so the summary or list model and the richer detailed model
 * stay consistent. The detailed model sets its extra properties first, then calls the filler. Sets
 * of authentication types and standard PKIs become per-option boolean models by membership tests.
 * Certificate and template conversions also call the identifier handler provider, access ticket
 * provider and role authorization service held in fields of the class.
 */
using Melsano.Spa.Api.Events;
using Melsano.Spa.Engine.Entities;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.BlockedRecipients;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Linq;
using Melsano.Pki;
using System.Security.Cryptography;

using Melsano.Spa.Engine.Services;
using Melsano.Spa.Api.Users;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Templates.Fields;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Events;
using Melsano.Signer.Api.Timestamps;
using Melsano.PdfService.Api.Signatures;
using Melsano.Signer.Site.Entities.Rubrics;
using FlowAction = Melsano.Signer.Site.Entities.FlowAction;
using FlowActionType = Melsano.Signer.Api.FlowActionType;
using SignatureModel = Melsano.Signer.Api.Documents.SignatureModel;
using ViewModel = Melsano.Signer.Site.Classes.ViewModel;
using DocumentTagData = Melsano.Signer.Api.Documents.DocumentTagData;
using System.IO;
using Melsano.PdfService.Api;
using Melsano.Signer.Api.LgpdSettings;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Spa.Api.Departments;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Spa.Api.Reports;
using Melsano.Signer.Api.CorporateReport;
using Melsano.Signer.Api.AutomationRoutines;
using Melsano.Spa.Api.Emails;
using Melsano.Spa.Api.Messaging;
using Melsano.Signer.Api.IdentifierSendBatches;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.AspNetCore.Http;
using RootRoles = Melsano.Signer.Api.RootRoles;
using SharingSafeflowEntities = Melsano.Signer.Site.Entities.SharingSafeflow;
using Safe = Melsano.Signer.Site.Entities.Safeflow.Safe;
using SafeStatus = Melsano.Signer.Site.Entities.SafeflowEntities.SafeStatus;
using Melsano.Signer.Site.Entities.SharingSafeflow;

namespace Melsano.Signer.Site.Services
{
    public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
        SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
        EventTypes, EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Copies Id, Label and Value; the ToData variant below leaves out Id, so data built from
        /// it carries only the label and value pair.
        /// </summary>
        public DocumentTagModel ToModel(DocumentTag tag) => new() {
            Id = tag.Id,
            Label = tag.Label,
            Value = tag.Value
        };
        public DocumentTagJson ToJson(DocumentTag tag) => new()
        {
            Id = tag.Id,
            Label = tag.Label,
            Value = tag.Value
        };
        public DocumentTagData ToData(DocumentTag tag) => new()
        {
            Label = tag.Label,
            Value = tag.Value
        };

        /// <summary>
        /// Splits flow actions by Type into signer and sign-rule DTOs, keeping their original
        /// order; for example, actions [Signer, SignRule, Signer] give two signers and one rule.
        /// Actions of any other type appear in neither list.
        /// </summary>
        public (List<SignerDto> signers, List<SignRuleDto> rules) ToSignersDto(List<FlowActionCreateModel> flowActions)
        {
            var signers = flowActions.FindAll(f => f.Type == FlowActionType.Signer).ConvertAll(f => new SignerDto(f));

            var rules = flowActions.FindAll(f => f.Type == FlowActionType.SignRule).ConvertAll(f => new SignRuleDto(f));

            return (signers, rules);
        }

        /// <summary>
        /// Delegates to the base converter's FillModel so events use the engine's common event
        /// model shape.
        /// </summary>
        public Melsano.Spa.Api.Events.EventModel<EventTypes, EntityTypes> ToModelEvent(Melsano.Spa.Engine.Entities.Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> e) => base.FillModel(e);

        /// <summary>
        /// Name, email and identifier come from the update request, while phone and subject are
        /// kept from the existing user, so an update through this path cannot change them.
        /// </summary>
        public UserData ToUserData(User user, UserUpdateRequest request) => new UserData
        {
            Name = request.Name,
            EmailAddress = request.Email,
            Identifier = request.Identifier,
            IdentifierType = request.IdentifierType,
            Phone = user.Phone,
            Subject = user.Subject
        };

        public UserUpdateRequest ToUserUpdate(ParticipantUserModel participantUserModel) => new()
        {
            Email = participantUserModel.Email,
            Identifier = participantUserModel.Identifier,
            IdentifierType = participantUserModel.IdentifierType,
            Name = participantUserModel.Name
        };

        /// <summary>
        /// A null list maps to null rather than an empty list; each result's Attachment must be
        /// non-null because its Id is read directly.
        /// </summary>
        public List<CreateAttachmentResult> ToModel(List<CreateAttachmentResultDto> result)
        {
            if (result == null)
                return null;

            return result.ConvertAll(r => new CreateAttachmentResult { UploadId = r.UploadId, AttachmentId = r.Attachment.Id });
        }

        /// <summary>
        /// The entity's CreationDate is exposed as the model's Date.
        /// </summary>
        public BlockedRecipientModel ToModel(BlockedRecipient recipient) => new()
        {
            Id = recipient.Id,
            Recipient = recipient.Recipient,
            Date = recipient.CreationDate,
            Ip = recipient.Ip
        };

        /// <summary>
        /// Shared by ToSummary and the detailed ToModel so both expose the same base security
        /// context fields; it overwrites any of these properties already set on the model.
        /// </summary>
        private void setSecurityContextFields(SecurityContextSummary model, SecurityContext securityContext)
        {
            model.Id = securityContext.Id;
            model.Name = securityContext.Name;
            model.PortugueseName = securityContext.PortugueseName;
            model.EnglishName = securityContext.EnglishName;
            model.SpanishName = securityContext.SpanishName;
            model.DisplayOrder = securityContext.DisplayOrder;
            model.AllowDigitalSignature = securityContext.AllowDigitalSignature;
            model.AllowTelrivikSignature = securityContext.AllowTelrivikSignature;
            model.CreationDate = securityContext.CreationDate;
            // The authentication type collection is turned into one flag per type, so it must not
            // be null here.
            model.AllowedElectronicTypes = ToModel(securityContext.AuthenticationTypes);
            model.RequireLivenessOnDatavalidAuthentication = securityContext.RequireLivenessOnDatavalidAuthentication;
            model.RequireLivenessOnSelfieAuthentication = securityContext.RequireLivenessOnSelfieAuthentication;
        }

        public SecurityContextSummary ToSummary(SecurityContext securityContext)
        {
            SecurityContextSummary summary = new SecurityContextSummary();
            setSecurityContextFields(summary, securityContext);
            return summary;
        }

        /// <summary>
        /// A null trust arbitrator leaves TrustedRoots and StandardPkis null instead of empty, and
        /// the common fields are filled afterwards by the shared filler.
        /// </summary>
        public SecurityContextModel ToModel(SecurityContext securityContext, TrustArbitratorJson trustArbitrator)
        {
            SecurityContextModel model = new SecurityContextModel
            {
                TrustedRoots = toTrustedRootUploads(trustArbitrator?.TrustedRoots.ToList()),
                StandardPkis = ToStandardPkisModel(trustArbitrator)
            };
            setSecurityContextFields(model, securityContext);
            return model;
        }

        /// <summary>
        /// Decodes each encoded root certificate and describes it as an upload whose Id is the
        /// Base64 form of its SHA-256 thumbprint; a 32-byte thumbprint gives a 44-character Id. A
        /// null list gives null, and an empty list gives an empty list.
        /// </summary>
        List<UploadModel> toTrustedRootUploads(List<string> trustedRoots)
        {
            if (trustedRoots == null)
                return null;

            var trustedRootsModelToReturn = new List<UploadModel>();

            foreach (var trustedRoot in trustedRoots)
            {
                var pkcert = PKCertificate.Decode(trustedRoot);

                trustedRootsModelToReturn.Add(new()
                {
                    Id = Convert.ToBase64String(pkcert.ThumbprintSHA256),
                    Name = pkcert.SubjectDisplayName,
                    ContentType = "application/x-x509-cert",
                });
            }

            return trustedRootsModelToReturn;
        }

        /// <summary>
        /// Each flag is true only when that type appears in the collection, so an empty collection
        /// yields a model with every flag false.
        /// </summary>
        public AuthenticationTypesModel ToModel(IEnumerable<AuthenticationTypes> authenticationTypes)
        {
            return new AuthenticationTypesModel
            {
                Whatsapp = authenticationTypes.Contains(AuthenticationTypes.Whatsapp),
                SMS = authenticationTypes.Contains(AuthenticationTypes.SMS),
                Otp = authenticationTypes.Contains(AuthenticationTypes.Otp),
                Selfie = authenticationTypes.Contains(AuthenticationTypes.Selfie),
                Datavalid = authenticationTypes.Contains(AuthenticationTypes.Datavalid),
                Email = authenticationTypes.Contains(AuthenticationTypes.Email),
                Pix = authenticationTypes.Contains(AuthenticationTypes.Pix),
                Liveness = authenticationTypes.Contains(AuthenticationTypes.Liveness),
                IdScan = authenticationTypes.Contains(AuthenticationTypes.IdScan)
            };
        }

        /// <summary>
        /// Returns null, not an all-false model, when the arbitrator or its standard PKI list is
        /// missing; otherwise each flag reflects whether that PKI is selected.
        /// </summary>
        public StandardPkisModel ToStandardPkisModel(TrustArbitratorJson taj)
        {
            if (taj?.StandardPkis == null)
                return null;

            var selectedStandardPkis = taj.StandardPkis;
            return new StandardPkisModel
            {
                Brazil = selectedStandardPkis.Contains(JsonStandardPkis.PkiBrazil),
                Italy = selectedStandardPkis.Contains(JsonStandardPkis.PkiItaly),
                Peru = selectedStandardPkis.Contains(JsonStandardPkis.PkiPeru),
                Fendavan = selectedStandardPkis.Contains(JsonStandardPkis.Fendavan),
                System = selectedStandardPkis.Contains(JsonStandardPkis.System),
                RegistroCivil = selectedStandardPkis.Contains(JsonStandardPkis.RegistroCivil)
            };
        }

        /// <summary>
        /// A null context maps to null. Unlike the summary, this model leaves out DisplayOrder and
        /// CreationDate.
        /// </summary>
        public SecurityContextSimpleModel ToSecurityContextSimpleModel(SecurityContext securityContext)
        {
            if (securityContext == null)
                return null;

            return new SecurityContextSimpleModel
            {
                Id = securityContext.Id,
                AllowDigitalSignature = securityContext.AllowDigitalSignature,
                AllowTelrivikSignature = securityContext.AllowTelrivikSignature,
                Name = securityContext.Name,
                SpanishName = securityContext.SpanishName,
                EnglishName = securityContext.EnglishName,
                PortugueseName = securityContext.PortugueseName,
                AllowedElectronicTypes = ToModel(securityContext.AuthenticationTypes),
                RequireLivenessOnDatavalidAuthentication = securityContext.RequireLivenessOnDatavalidAuthentication,
                RequireLivenessOnSelfieAuthentication = securityContext.RequireLivenessOnSelfieAuthentication
            };
        }

        /// <summary>
        /// Picks an identifier handler from the certificate itself, then uses it to read the holder
        /// identifier and the company identifier and name.
        /// </summary>
        public CscCertificateModel ToModel(PKCertificate pkCert, string credentialId)
        {
            var identifierHandler = identifierHandlerProvider.InferFromCertificate(pkCert);

            var (companyIdentifier, companyName) = identifierHandler.GetCompanyInfoFromPkCertificate(pkCert);
            string identifier = identifierHandler.GetIdentifierFromPkCertificate(pkCert);
            return new CscCertificateModel
            {
                CredentialId = credentialId,
                CertificateAuthority = pkCert.IssuerDisplayName,
                HolderName = pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName,
                HolderIdentifier = identifier,
                CompanyName = companyName,
                CompanyIdentifier = companyIdentifier,
                Thumbprint = Convert.ToBase64String(pkCert.ThumbprintSHA256),
                ValidityStartDate = pkCert.ValidityStart,
                ValidityEndDate = pkCert.ValidityEnd,
                Email = pkCert.EmailAddress,
                IsExpired = pkCert.ValidityEnd < DateTimeOffset.Now
            };
        }

        public CscSignatureBatchArgumentsModel ToCscSignatureBatchArgumentsModel(string provider, string credentialId)
        {
            return new CscSignatureBatchArgumentsModel { Provider = provider, CredentialId = credentialId };
        }

        /// <summary>
        /// Matches the signed hash entry whose SignedHash bytes equal the document's ToSignHash,
        /// comparing byte by byte. First throws InvalidOperationException when no entry matches, so
        /// every document in the batch needs a returned hash.
        /// </summary>
        public DocumentSignatureModel ToModel(BatchDocumentToSignModel toSignModel, List<CscSignedHashDto> signedHashes)
        {
            var signedHash = signedHashes.First(sh => sh.SignedHash.SequenceEqual(toSignModel.ToSignHash));

            return new DocumentSignatureModel
            {
                DocumentId = toSignModel.DocumentId,
                Token = toSignModel.Token,
                Signature = signedHash.Signature
            };
        }

        #region Template

        /// <summary>
        /// Fills the fields shared by list and detailed template models, overwriting any already
        /// set.
        /// </summary>
        private void setTemplateFields(TemplateListModel model, Template template)
        {
            model.Id = template.Id;
            model.Name = template.Name;
            model.Description = template.Description;
            model.IsEnabled = template.IsEnabled;
            model.CreationDate = template.CreationDate;
            model.ShareKey = template.ShareKey;
            model.ShareLinkEnabled = template.ShareLinkEnabled;
            model.UpdateDate = template.UpdateDate;
            model.FileType = template.FileType;
            // Any file type other than PDF is reported with the Word document content type.
            model.ContentType = template.FileType == TemplateFileTypes.Pdf ? "application/pdf" : "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            model.TotalCreated = template.TotalCreated;
            // The preview link always carries preview=true and is issued through the access ticket
            // provider, so the returned location points at the template's preview endpoint.
            var queryParameters = new Dictionary<string, string>() { { "preview", "true" } };
            model.PreviewLocation = accessTicketProvider.GetDownloadLink($"/api/templates/{template.Id}/preview", QueryString.Create(queryParameters));
        }

        /// <summary>
        /// CanDelete is true only when the caller's permissions on this template include
        /// TemplatesDelete.
        /// </summary>
        public TemplateListModel ToListModel(Template template, ClaimsPrincipal claims)
        {
            TemplateListModel model = new TemplateListModel
            {
                CanDelete = roleAuthorizationService.GetPermissions(claims, template).Contains(Permissions.TemplatesDelete)
            };

            setTemplateFields(model, template);

            return model;
        }

        /// <summary>
        /// A template without ordered fields yields null Fields, not an empty list; the shared
        /// template fields are filled after the initializer.
        /// </summary>
        public TemplateModel ToModel(Template template)
        {
            List<TemplateFieldModel> fieldModels = template.OrderedFields?.ConvertAll(ToModel);

            TemplateModel model = new TemplateModel
            {
                OrganizationId = template.SubscriptionId,
                Fields = fieldModels,
                Recipients = template.TemplateRecipients,
                SecurityContextId = template.SecurityContextId,
                SignatureType = template.SignatureType,
                NameTemplate = template.NameTemplate,
                FolderId = template.FolderId,
                IsRestricted = template.IsRestricted,
                ConvertToPdfA = template.ConvertToPdfA,
                PdfAProfile = template.PdfAProfile
            };

            setTemplateFields(model, template);

            return model;
        }

        /// <summary>
        /// When a form is given, fields whose form entry is marked Hidden are removed; fields with
        /// no entry in the form stay visible. Without a form every ordered field is kept.
        /// </summary>
        public TemplateFormModel ToFormModel(Template template, TemplateFormJson form = null, bool canDelete = false)
        {
            List<TemplateField> fields = template.OrderedFields;
            if (form != null && fields != null)
                fields = fields.FindAll(f => !form.Values.ContainsKey(f.Id) || !form.Values[f.Id].Hidden);

            return new TemplateFormModel
            {
                Id = template.Id,
                Name = template.Name,
                Description = template.Description,
                CanDelete = canDelete,
                Fields = fields?.ConvertAll(f => ToFormModel(f, form?.Values)),
                ActionType = template.TemplateRecipients?.FirstOrDefault(r => r.PerformActionAfterCapture)?.Type
            };
        }

        public TemplateFieldModel ToModel(TemplateField field)
        {
            TemplateFieldModel model = new TemplateFieldModel();
            setTemplateFieldInformation(model, field);

            return model;
        }

        /// <summary>
        /// Shared by ToModel and ToFormModel so both field models carry the same base information;
        /// field.Config must be non-null because its values are read directly.
        /// </summary>
        private void setTemplateFieldInformation(TemplateFieldModel model, TemplateField field)
        {
            model.Id = field.Id;
            model.Name = field.Name;
            model.Description = field.Description;
            model.Key = field.Key;
            model.Type = field.Type;
            model.Order = field.Order;
            model.IsRequired = field.IsRequired;
            model.AllowedValues = field.Config.AllowedValues;
            model.PositiveValue = field.Config.PositiveValue;
            model.NegativeValue = field.Config.NegativeValue;
            model.IsTemplateDefined = field.IsTemplateDefined;
        }

        /// <summary>
        /// Value is set only when the form values contain this field's Id; otherwise it keeps its
        /// default.
        /// </summary>
        public TemplateFieldFormModel ToFormModel(TemplateField field, Dictionary<Guid, TemplateFieldFormData> values)
        {
            TemplateFieldFormModel model = new TemplateFieldFormModel();
            setTemplateFieldInformation(model, field);

            if (values != null && values.ContainsKey(field.Id))
            {
                model.Value = values[field.Id].Value;
            }

            return model;
        }

        #endregion
    }
}
