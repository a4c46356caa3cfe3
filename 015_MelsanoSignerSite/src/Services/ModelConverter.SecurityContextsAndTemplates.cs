/*
 * Converts signer entities and DTOs into the site's API models, covering attachments, blocked
 * recipients, security contexts with their trust settings, CSC certificates and signed hashes,
 * templates and their fields, flow actions and participants. Summary and detailed models share
 * private setters (setSecurityContextFields, setTemplateFields, setTemplateFieldInformation), so
 * common fields are filled the same way and the detailed variant only adds its extra data. Some
 * conversions call the class's identifierHandlerProvider, accessTicketProvider and
 * roleAuthorizationService members. Null input is handled per method: some return null, while
 * others read the argument directly and need it non-null.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.BlockedRecipients;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using TemplateListModel = Melsano.Signer.Api.Templates.TemplateListModel;

namespace Melsano.Signer.Site.Services
{
	public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
		SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
		EventTypes, EntityTypes, Roles, RootRoles>
	{
		public List<CreateAttachmentResult> ToModel(List<CreateAttachmentResultDto> result)
		{
			// A null list gives null, not an empty list, so callers can tell "no result" apart
			// from "zero attachments".
			if (result == null)
				return null;

			// ConvertAll keeps the input order with one result per DTO; each DTO's Attachment must
			// be non-null.
			return result.ConvertAll(r => new CreateAttachmentResult
			{
				UploadId = r.UploadId,
				AttachmentId = r.Attachment.Id
			});
		}

		public BlockedRecipientModel ToModel(BlockedRecipient recipient)
		{
			// There is no null guard here, so the recipient must be non-null.
			return new BlockedRecipientModel()
			{
				Id = recipient.Id,
				Recipient = recipient.Recipient,
				Date = recipient.CreationDate,
				Ip = recipient.Ip
			};
		}

		/// <summary>
		/// The common filler for summaries and detailed models. It accepts any
		/// SecurityContextSummary, which is why ToModel can pass a SecurityContextModel here after
		/// setting its trust fields.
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

			// Turns the context's list of authentication types into one flag per type; that list
			// must be non-null, because Enumerable.Contains throws on a null source.
			model.AllowedElectronicTypes = ToModel(securityContext.AuthenticationTypes);
			model.RequireLivenessOnDatavalidAuthentication = securityContext.RequireLivenessOnDatavalidAuthentication;
			model.RequireLivenessOnSelfieAuthentication = securityContext.RequireLivenessOnSelfieAuthentication;
		}

		public SecurityContextSummary ToSummary(SecurityContext securityContext)
		{
			var model = new SecurityContextSummary();
			setSecurityContextFields(model, securityContext);
			return model;
		}

		public SecurityContextModel ToModel(SecurityContext securityContext, TrustArbitratorJson trustArbitrator)
		{
			var model = new SecurityContextModel();
			// The null-conditional only guards trustArbitrator itself: a null arbitrator yields
			// null TrustedRoots, but a non-null arbitrator must carry a non-null TrustedRoots or
			// ToList throws.
			model.TrustedRoots = toTrustedRootUploads(trustArbitrator?.TrustedRoots.ToList());
			model.StandardPkis = ToStandardPkisModel(trustArbitrator);
			setSecurityContextFields(model, securityContext);
			return model;
		}
		private List<UploadModel> toTrustedRootUploads(List<string> trustedRoots)
		{
			// A null list passes straight through as null, so the model shows "no trusted roots
			// configured" rather than an empty upload list.
			if (trustedRoots == null)
				return null;
			var uploadModels = new List<UploadModel>();
			foreach (var tr in trustedRoots)
			{
				// Each entry is decoded as a certificate with no catch here, so one undecodable
				// root aborts the whole conversion.
				var root = PKCertificate.Decode(tr);
				// Id is the Base64 of the 32-byte SHA-256 thumbprint, which is always a
				// 44-character string, so the same root gives the same Id each time.
				uploadModels.Add(new UploadModel { Id = Convert.ToBase64String(root.ThumbprintSHA256), Name = root.SubjectDisplayName, ContentType = "application/x-x509-cert" });
			}
			return uploadModels;
		}

		public AuthenticationTypesModel ToModel(IEnumerable<AuthenticationTypes> authenticationTypes)
		{
			// Each flag is true when its enum value appears at least once. Duplicates change
			// nothing, an empty list gives all flags false, and each Contains call scans the
			// sequence again.
			return new AuthenticationTypesModel()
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

		public StandardPkisModel ToStandardPkisModel(TrustArbitratorJson taj)
		{
			// Both a missing arbitrator and a missing list return null instead of an all-false
			// model, so "not configured" stays distinct from "none selected".
			if (taj?.StandardPkis == null)
			{
				return null;
			}

			var model = taj.StandardPkis;
			return new StandardPkisModel()
			{
				Brazil = model.Contains(JsonStandardPkis.Brazil),
				Italy = model.Contains(JsonStandardPkis.Italy),
				Peru = model.Contains(JsonStandardPkis.Peru),
				Fendavan = model.Contains(JsonStandardPkis.FendaVan),
				System = model.Contains(JsonStandardPkis.System),
				RegistroCivil = model.Contains(JsonStandardPkis.RegistroCivil)
			};
		}

		public SecurityContextSimpleModel ToSecurityContextSimpleModel(SecurityContext securityContext)
		{
			if (securityContext == null)
				return null;

			// Same mapping as setSecurityContextFields minus DisplayOrder and CreationDate, and
			// unlike it, a null context returns null.
			return new SecurityContextSimpleModel()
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

		public CscCertificateModel ToModel(PKCertificate pkCert, string credentialId)
		{
			// The handler is picked from the certificate itself and decides how the holder
			// identifier and company data below are read.
			var identifierHandler = identifierHandlerProvider.InferFromCertificate(pkCert);

			var (companyIdentifier, companyName) = identifierHandler.GetCompanyInfoFromPkCertificate(pkCert);
			// HolderName prefers the Brazilian PKI Responsavel field and falls back to the subject
			// display name when that data or field is null. IsExpired is judged against the
			// current time at conversion, and a certificate not yet valid is not flagged.
			return new CscCertificateModel
			{
				CredentialId = credentialId,
				Email = pkCert.EmailAddress,
				CertificateAuthority = pkCert.IssuerDisplayName,
				HolderName = pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName,
				HolderIdentifier = identifierHandler.GetIdentifierFromPkCertificate(pkCert),
				CompanyName = companyName,
				CompanyIdentifier = companyIdentifier,
				Thumbprint = Convert.ToBase64String(pkCert.ThumbprintSHA256),
				ValidityStartDate = pkCert.ValidityStart,
				ValidityEndDate = pkCert.ValidityEnd,
				IsExpired = pkCert.ValidityEnd < DateTimeOffset.Now
			};
		}

		public CscSignatureBatchArgumentsModel ToCscSignatureBatchArgumentsModel(string provider, string credentialId)
		{
			return new CscSignatureBatchArgumentsModel
			{
				Provider = provider,
				CredentialId = credentialId
			};
		}

		public DocumentSignatureModel ToModel(BatchDocumentToSignModel toSignModel, List<CscSignedHashDto> signedHashes)
		{
			// Pairs the document with its signature by byte-comparing each DTO's SignedHash with
			// the document's ToSignHash. First throws InvalidOperationException when nothing
			// matches, and if several match, the earliest wins.
			var signedHash = signedHashes.First(sh => sh.SignedHash.SequenceEqual(toSignModel.ToSignHash));
			return new DocumentSignatureModel
			{
				DocumentId = toSignModel.DocumentId,
				Token = toSignModel.Token,
				Signature = signedHash.Signature
			};
		}

		/// <summary>
		/// Shared by list and detailed template models; TemplateModel is passed here, so it is a
		/// TemplateListModel.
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
			// Only Pdf maps to application/pdf; every other file type is reported as a Word .docx
			// content type.
			model.ContentType = template.FileType == TemplateFileTypes.Pdf ? "application/pdf" : "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
			model.TotalCreated = template.TotalCreated;
			// The preview link is built by accessTicketProvider from the template's preview path
			// plus a preview=true query string, so each conversion produces its own link.
			var queryParameters = new Dictionary<string, string>() { { "preview", "true" } };
			var previewLocation = accessTicketProvider.GetDownloadLink($"/api/templates/{template.Id}/preview", QueryString.Create(queryParameters));
			model.PreviewLocation = previewLocation;
		}
		public TemplateListModel ToListModel(Template template, ClaimsPrincipal claims)
		{
			// CanDelete is true only when the caller's permissions on this specific template
			// include Templates_List_DeleteTemplate.
			var model = new TemplateListModel()
			{
				CanDelete = roleAuthorizationService.GetPermissions(claims, template).Contains(Permissions.Templates_List_DeleteTemplate)
			};
			setTemplateFields(model, template);
			return model;
		}
		public TemplateModel ToModel(Template template)
		{
			// A null OrderedFields leaves Fields null; the method group resolves to the
			// TemplateField overload, so field order is kept.
			var fields = template.OrderedFields?.ConvertAll(ToModel);
			var model = new TemplateModel()
			{
				OrganizationId = template.SubscriptionId,
				Fields = fields,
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
		public TemplateFormModel ToFormModel(Template template, TemplateFormJson form = null, bool canDelete = false)
		{
			var fields = template.OrderedFields;
			// Filtering happens only when both a saved form and fields exist; otherwise every
			// ordered field is shown.
			if (form != null && fields != null)
			{
				// A field is dropped only when the form has an entry for it marked Hidden. For
				// example, with fields A, B, C and entries A hidden and B visible, the result is
				// B, C. FindAll builds a new list, so the template's own list is untouched.
				fields = fields.FindAll(f => !form.Values.ContainsKey(f.Id) || !form.Values[f.Id].Hidden);
			}

			// ActionType comes from the first recipient that performs its action after capture,
			// and is null when there are no recipients or none qualifies.
			var model = new TemplateFormModel()
			{
				Id = template.Id,
				Name = template.Name,
				Description = template.Description,
				Fields = fields?.ConvertAll(f => ToFormModel(f, form?.Values)),
				CanDelete = canDelete,
				ActionType = template.TemplateRecipients?.FirstOrDefault(r => r.PerformActionAfterCapture)?.Type
			};

			return model;
		}

		public TemplateFieldModel ToModel(TemplateField field)
		{
			var model = new TemplateFieldModel();
			setTemplateFieldInformation(model, field);
			return model;
		}

		/// <summary>
		/// Field.Config must be non-null, since its allowed, positive and negative values are read
		/// unguarded.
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

		public TemplateFieldFormModel ToFormModel(TemplateField field, Dictionary<Guid, TemplateFieldFormData> values)
		{
			var model = new TemplateFieldFormModel();
			setTemplateFieldInformation(model, field);

			// Value is set only when the saved values hold an entry for this field; otherwise it
			// keeps the model's default.
			if (values != null && values.ContainsKey(field.Id))
				model.Value = values[field.Id].Value;

			return model;
		}

		public FlowActionCreateModel ToModel(FlowActionCreateBaseModel baseModel, ParticipantUserModel user, List<ParticipantUserModel> ruleUsers, bool performActionAfterCapture)
		{
			// Combines the resolved user and rule users with the settings copied from the base
			// model, and maps performActionAfterCapture onto TemplateStartingAction.
			return new FlowActionCreateModel()
			{
				User = user,
				RuleUsers = ruleUsers,
				TemplateStartingAction = performActionAfterCapture,

				AllowElectronicSignature = baseModel.AllowElectronicSignature,
				AllowRuleFlowToContinueIfRefused = baseModel.AllowRuleFlowToContinueIfRefused,
				DisableEmailAuthenticationToSignElectronically = baseModel.DisableEmailAuthenticationToSignElectronically,
				NumberRequiredActions = baseModel.NumberRequiredActions,
				PrePositionedMarks = baseModel.PrePositionedMarks,
				RequireAuthenticatorAppToSignElectronically = baseModel.RequireAuthenticatorAppToSignElectronically,
				RequireCompanyCertificate = baseModel.RequireCompanyCertificate,
				RequireDatavalidAuthenticationToSignElectronically = baseModel.RequireDatavalidAuthenticationToSignElectronically,
				RequiredCertificateHolderTypeToSign = baseModel.RequiredCertificateHolderTypeToSign,
				RequiredCertificateTypeToSign = baseModel.RequiredCertificateTypeToSign,
				RequiredCompanyIdentifier = baseModel.RequiredCompanyIdentifier,
				RequirePixAuthenticationToSignElectronically = baseModel.RequirePixAuthenticationToSignElectronically,
				RequireIdScanAuthenticationToSignElectronically = baseModel.RequireIdScanAuthenticationToSignElectronically,
				RequireSelfieAuthenticationToSignElectronically = baseModel.RequireSelfieAuthenticationToSignElectronically,
				RequireSmsAuthenticationToSignElectronically = baseModel.RequireSmsAuthenticationToSignElectronically,
				RequireWhatsappAuthenticationToSignElectronically = baseModel.RequireWhatsappAuthenticationToSignElectronically,
				RuleName = baseModel.RuleName,
				SignatureInitialsMode = baseModel.SignatureInitialsMode,
				Step = baseModel.Step,
				Title = baseModel.Title,
				Type = baseModel.Type,
				XadesOptions = baseModel.XadesOptions,
				NotificationLanguage = baseModel.NotificationLanguage
			};

		}

		public ParticipantUserModel ToModel(RecipientUserModel user)
		{
			// The cast to object makes this a plain reference null check, bypassing any ==
			// operator that RecipientUserModel may define.
			if ((object)user == null) return null;
			return new ParticipantUserModel
			{
				Id = user.Id,
				Name = user.Name,
				Email = user.Email,
				IdentifierType = user.IdentifierType,
				Identifier = user.Identifier,
				Identifiers = user.Identifiers,
				Phone = user.Phone
			};
		}
	}
}
