/*
 * Turns the site's entities for flow actions, notifications, users, documents, folders,
 * certificates, billing plans and signature evidences into the API's models. Navigation properties
 * such as Subscription, Folder, Agent and User are either null-checked or must be loaded by the
 * caller. Certificate, Document and the list a converter works on must also be loaded. Several
 * overloads build on another one and then overwrite the fields they know better: the participant
 * document list builds on the owner list, and the organization signature image on the plain one.
 * Download locations come from accessTicketProvider and permissions come from
 * roleAuthorizationService.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.AuthenticationProfile;
using System.Security.Claims;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.TermsOfUse;
using Melsano.Signer.Api.Transactions;
using Melsano.Spa.Engine.Services;
using Subscription = Melsano.Signer.Site.Entities.Subscription;
using Agent = Melsano.Signer.Site.Entities.Agent;
using User = Melsano.Signer.Site.Entities.User;
using Application = Melsano.Signer.Site.Entities.Application;
using SubscriptionAccess = Melsano.Signer.Site.Entities.SubscriptionAccess;
using ApplicationKey = Melsano.Signer.Site.Entities.ApplicationKey;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using CertificateUser = Melsano.Signer.Site.Entities.CertificateUser;
using BillingPlan = Melsano.Signer.Site.Entities.BillingPlan;
using FolderAccess = Melsano.Signer.Site.Entities.FolderAccess;
using TermsOfUseVersion = Melsano.Signer.Site.Entities.TermsOfUseVersion;
using DocumentMark = Melsano.Signer.Site.Entities.DocumentMark;
using Document = Melsano.Signer.Site.Entities.Document;
using Notification = Melsano.Signer.Site.Entities.Notification;
using SignatureImage = Melsano.Signer.Site.Entities.SignatureImage;
using DatavalidIdentifier = Melsano.Signer.Site.Entities.DatavalidIdentifier;
using AuthenticationProfile = Melsano.Signer.Site.Entities.AuthenticationProfile;
using FlowAction = Melsano.Signer.Site.Entities.FlowAction;
using DocumentTag = Melsano.Signer.Site.Entities.DocumentTag;
using Identifier = Melsano.Signer.Site.Entities.Identifier;
using DocumentUser = Melsano.Signer.Site.Entities.DocumentUser;
using Folder = Melsano.Signer.Site.Entities.Folder;
using FlowActionTicketAuthenticationType = Melsano.Signer.Site.Classes.Dto.FlowActionDto.FlowActionTicketAuthenticationType;

namespace Melsano.Signer.Site.Services
{
	/// <summary>
	/// Converters the other pieces and the repositories call, written from their callers and the
	/// contract models.
	/// </summary>
	public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
		SubscriptionModel, Api.Users.UserModel, Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData, Api.Authorization.SubscriptionAccessModel,
		Api.Authorization.SubscriptionAccessDetailedModel, EventTypes, EntityTypes, Roles, RootRoles>
	{
		#region Flow actions
		/// <summary>
		/// A flow action of any kind: its participant (the action's own e-mail, phone and operator
		/// over the user's) or its rule's members with their completion dates.
		/// </summary>
		public FlowActionModel ToModel(FlowAction action, FlowActionTicketAuthenticationType? ticketAuthenticationType)
		{
			// These fields are common to every kind of action, and the switch below adds what
			// depends on the concrete type. An action of any other type keeps the default Type and
			// only these fields.
			var model = new FlowActionModel
			{
				Id = action.Id,
				Step = action.Step,
				Status = action.Status,
				Title = action.Title,
				CreationDate = action.CreationDate,
				PendingDate = action.PendingDate,
				UpdateDate = action.UpdateDate,
			};
			switch (action)
			{
				case Entities.Signer signer:
					model.Type = FlowActionType.Signer;
					// When the signer has no loaded User, the User model is null. Otherwise the
					// signer's own e-mail, phone, operator e-mail and identifier type go to
					// ToParticipantUserModel together with the user.
					model.User = signer.User != null ? ToParticipantUserModel(signer.User, signer.EmailAddress, signer.Phone, signer.OperatorEmail, signer.IdentifierType) : null;
					model.CanSignElectronically = signer.AllowElectronicSignature;
					// RequiredAuthenticationToSignElectronically is read without a null check, so
					// it must be non-null for signers and sign rules.
					model.RequireDatavalidAuthenticationToSignElectronically = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Datavalid);
					break;
				case Entities.SignRule signRule:
					model.Type = FlowActionType.SignRule;
					model.RuleName = signRule.RuleName;
					model.CanSignElectronically = signRule.AllowElectronicSignature;
					model.RequireDatavalidAuthenticationToSignElectronically = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Datavalid);
					// Null when the rule's users are not loaded. A rule member's own e-mail wins
					// over the account e-mail of their user, and Name and SocialName stay null
					// when that User is missing.
					model.SignRuleUsers = signRule.SignRuleUsers?.ConvertAll(u => new FlowActionRuleUserModel
					{
						Id = u.UserId,
						Name = u.User?.Name,
						SocialName = u.User?.SocialName,
						Email = u.EmailAddress ?? u.User?.EmailAddress,
						SignatureDate = u.SignatureDate,
					});
					break;
				case Entities.Approver approver:
					model.Type = FlowActionType.Approver;
					model.User = approver.User != null ? ToParticipantUserModel(approver.User, approver.EmailAddress, approver.Phone, approver.OperatorEmail, approver.IdentifierType) : null;
					break;
				case Entities.ApproverRule approverRule:
					model.Type = FlowActionType.ApproverRule;
					model.RuleName = approverRule.RuleName;
					// CompleteActionDate is the approval date, or the refusal date when there is
					// no approval, so it marks when the member acted either way. It is null when
					// neither date is set.
					model.RuleUsers = approverRule.ApproverRuleUsers?.ConvertAll(u => new FlowActionRuleUserModel
					{
						Id = u.UserId,
						Name = u.User?.Name,
						SocialName = u.User?.SocialName,
						Email = u.EmailAddress ?? u.User?.EmailAddress,
						CompleteActionDate = u.ApprovalDate ?? u.RefusalDate,
					});
					break;
			}
			return model;
		}

		/// <summary>
		/// What the caller may do on the document, from their permissions on its organization.
		/// </summary>
		public DocumentPermissionsModel ToPermissionsModel(Document doc, ClaimsPrincipal claims)
		{
			// doc.Subscription must be loaded for the permission lookup. The permissions go into a
			// set so each of the thirteen checks below is a constant-time lookup. Two model names
			// differ from their permissions: UpdateDocumentVersion reads AddDocumentVersion and
			// Refuse reads RefuseDocument.
			var permissions = roleAuthorizationService.GetPermissions(claims, doc.Subscription).ToHashSet();
			return new DocumentPermissionsModel
			{
				Move = permissions.Contains(Permissions.MoveDocument),
				EditFlow = permissions.Contains(Permissions.EditFlow),
				ViewSignedDocumentWithExternalFlowBeforeCompleted = permissions.Contains(Permissions.ViewSignedDocumentWithExternalFlowBeforeCompleted),
				SubmitExternalFlowFiles = permissions.Contains(Permissions.SubmitExternalFlowFiles),
				UpdateDocumentVersion = permissions.Contains(Permissions.AddDocumentVersion),
				CreateAttachments = permissions.Contains(Permissions.CreateAttachments),
				DeleteAttachments = permissions.Contains(Permissions.DeleteAttachments),
				ViewPrivateAttachments = permissions.Contains(Permissions.ViewPrivateAttachments),
				EditAttachments = permissions.Contains(Permissions.EditAttachments),
				CreateMeeting = permissions.Contains(Permissions.CreateMeeting),
				DeleteMeeting = permissions.Contains(Permissions.DeleteMeeting),
				Refuse = permissions.Contains(Permissions.RefuseDocument),
				EditInformation = permissions.Contains(Permissions.EditDocumentInformation),
			};
		}
		#endregion

		#region Notifications
		/// <summary>
		/// A notification of a document as its recipient sees it; the subject is given by the
		/// caller (the notification type's subject).
		/// </summary>
		public NotificationModel ToModel(Notification notification, string subject) => new NotificationModel
		{
			Id = notification.Id,
			Type = notification.Type,
			RecipientType = notification.RecipientType,
			Recipient = notification.Recipient,
			Subject = subject,
			IsContentHtml = notification.IsContentHtml,
			IsBlocked = notification.ShouldBeBlocked,
			Status = notification.Status,
			LastSendError = notification.LastSendError,
			RetryCount = notification.RetryCount,
			StatusUpdateDate = notification.StatusUpdateDate,
			CreationDate = notification.CreationDate,
			SendDate = notification.SendDate,
			Evidences = notification.Evidences?.ConvertAll(e => new NotificationEvidenceModel
			{
				Id = e.Id,
				Type = e.Type,
				CreationDate = e.CreationDate,
				Text = e.Text,
				Ip = e.Ip,
			}),
		};
		#endregion

		#region Users
		/// <summary>
		/// The image link points at the certificates signature-image path keyed by the image's own
		/// id, wrapped by accessTicketProvider.GetDownloadLink.
		/// </summary>
		public SignatureImageModel ToModel(SignatureImage image) => new SignatureImageModel
		{
			Name = image.Name,
			ImageTicket = new TicketModel { Location = accessTicketProvider.GetDownloadLink($"/api/certificates/signature-image/{image.Id}") },
			AlignTextOnMiddle = image.AlignTextOnMiddle,
			ShowSignerInformation = image.ShowSignerInformation,
		};

		/// <summary>
		/// The organization's signature image, fetched through the organization's image link.
		/// </summary>
		public SignatureImageModel ToModel(SignatureImage image, Guid? subscriptionId)
		{
			// Builds on the plain model and then swaps its image link for the organization's link
			// when an organization id is given. SubscriptionId is copied even when null, and in
			// that case the image's own link stays.
			var model = ToModel(image);
			model.SubscriptionId = subscriptionId;
			if (subscriptionId.HasValue)
			{
				model.ImageTicket = ToOrganizationsSignatureImageTicketModel(subscriptionId.Value);
			}
			return model;
		}

		public DatavalidIdentifierModel ToModel(DatavalidIdentifier datavalid) => new DatavalidIdentifierModel
		{
			Status = datavalid.Status,
			LastQueryDate = datavalid.LastQueryDate,
		};

		/// <summary>
		/// A user found by autocomplete, flagged with their access to the organization asked for.
		/// </summary>
		public UserDisplayModel ToModel(User user, bool? hasAccessInOrganization = null) => new UserDisplayModel
		{
			Id = user.Id,
			Name = user.Name,
			SocialName = user.SocialName,
			EmailAddress = user.EmailAddress,
			Phone = user.Phone,
			Identifier = user.Identifier,
			NotificationLanguage = user.NotificationLanguage,
			Identifiers = toActiveIdentifierModels(user.Identifiers),
			HasAccessInOrganization = hasAccessInOrganization,
		};

		/// <summary>
		/// HasCompanyImage only tells whether an image was stored, meaning ImageStorageId is
		/// non-empty. The storage id itself is not copied into the model.
		/// </summary>
		public AuthenticationProfileModel ToModel(AuthenticationProfile profile) => new AuthenticationProfileModel
		{
			Id = profile.Id,
			Type = profile.Type,
			Document = profile.Document,
			DocumentEmissionDate = profile.DocumentEmissionDate,
			Uf = profile.Uf,
			CompanyName = profile.CompanyName,
			CompanyIdentifier = profile.CompanyIdentifier,
			HasCompanyImage = !string.IsNullOrEmpty(profile.ImageStorageId),
		};
		#endregion

		#region Organization documents
		/// <summary>
		/// Folder is converted only when it is loaded, so a document without a folder is listed
		/// with a null Folder.
		/// </summary>
		public OrganizationDocumentListModel ToOrganizationListModel(Document doc) => new OrganizationDocumentListModel
		{
			Id = doc.Id,
			Name = doc.Name,
			CreationDate = doc.CreationDate,
			UpdateDate = doc.UpdateDate,
			Folder = doc.Folder != null ? ToModel(doc.Folder) : null,
			Type = doc.Type,
			Status = doc.Status,
		};
		#endregion

		#region Document lists
		/// <summary>
		/// A document of an application's list; the tags are the document's (null when it has none).
		/// </summary>
		public DocumentListModel ToListModel(Document doc, List<DocumentTag> tags) => new DocumentListModel
		{
			Id = doc.Id,
			Name = doc.Name,
			CreationDate = doc.CreationDate,
			UpdateDate = doc.UpdateDate,
			Folder = doc.Folder != null ? ToModel(doc.Folder) : null,
			Organization = doc.Subscription != null && doc.Subscription.OwnerId == null ? ToOrganizationModel(doc.Subscription) : null,
			Type = doc.Type,
			IsOwner = true,
			Tags = ToModel(tags),
		};

		/// <summary>
		/// A document of a participant's list: the participant's row tells whether the document waits
		/// on them and which of their actions is pending.
		/// </summary>
		public DocumentListModel ToListModel(DocumentUser documentUser, Guid userId, List<DocumentTag> tags = null, ClaimsPrincipal claims = null)
		{
			// Builds the owner-view model first and then corrects it for this participant. IsOwner
			// becomes the comparison of the document's creator with userId, replacing the true
			// that the other overload always sets. documentUser.Document must be loaded.
			var model = ToListModel(documentUser.Document, tags);
			model.IsOwner = documentUser.Document.CreatedById == userId;
			// PendingForUser and the four action ids are copied from the participant's row as
			// stored, whichever of them the row holds.
			model.PendingForUser = documentUser.IsPending;
			model.Actions = new FlowActionPendingModel
			{
				SignerId = documentUser.SignerId,
				ApproverId = documentUser.ApproverId,
				SignRuleId = documentUser.SignRuleId,
				ApproverRuleId = documentUser.ApproverRuleId,
			};
			return model;
		}

		public Api.Webhooks.DocumentsDeletedModel ToDocumentDeletedModel(List<Document> docs, Api.Webhooks.DocumentsDeletedAction action) => new Api.Webhooks.DocumentsDeletedModel
		{
			Action = action,
			Documents = docs.ConvertAll(d => ToDocumentInformationModel(d)),
		};
		#endregion

		#region Electronic signature
		/// <summary>
		/// Only the QR code text of the stored authentication is exposed.
		/// </summary>
		public Api.Signature.ElectronicSignaturePixAuthenticationResponse ToModel(Entities.ElectronicSignaturePixAuthentication pixAuthentication) => new Api.Signature.ElectronicSignaturePixAuthenticationResponse
		{
			QrCodeText = pixAuthentication.QrCodeText,
		};
		#endregion

		#region Identifiers
		public Api.Users.UserIdentifierModel ToModel(Identifier identifier) => new Api.Users.UserIdentifierModel
		{
			Id = identifier.Id,
			Type = identifier.Type,
			Value = identifier.Value,
		};
		#endregion

		#region Validation results
		/// <summary>
		/// A PKI validation's results; the PKI library reports no indeterminate items, so that list
		/// is empty.
		/// </summary>
		public ValidationResultsModel ToModel(Melsano.Pki.ValidationResults results) => results == null ? null : new ValidationResultsModel
		{
			PassedChecks = results.PassedChecks.ConvertAll(ToModel),
			Errors = results.Errors.ConvertAll(ToModel),
			Warnings = results.Warnings.ConvertAll(ToModel),
			IndeterminateItens = new List<ValidationItemModel>(),
		};

		/// <summary>
		/// Type becomes the name of the enum member. Nested results go through the results
		/// overload, which returns null for null and calls back here for every item, so a tree of
		/// any depth is copied whole.
		/// </summary>
		public ValidationItemModel ToModel(Melsano.Pki.ValidationItem item) => new ValidationItemModel
		{
			Type = item.Type.ToString(),
			Message = item.Message,
			Detail = item.Detail,
			InnerValidationResults = item.InnerValidationResults != null ? ToModel(item.InnerValidationResults) : null,
		};
		#endregion

		#region Folders
		/// <summary>
		/// A folder with its document count (folders without documents are absent from the counts).
		/// </summary>
		public FolderCountModel ToModel(Folder folder, Dictionary<Guid, int> documentsByFolder) => new FolderCountModel
		{
			Id = folder.Id,
			Name = folder.Name,
			ParentId = folder.ParentFolderId,
			OrganizationName = folder.Subscription?.Name,
			TotalDocuments = documentsByFolder.GetValueOrDefault(folder.Id),
		};

		public FolderContentItem ToContentItem(Document doc) => new FolderContentItem
		{
			Id = doc.Id,
			Name = doc.Name,
			IsConcluded = doc.IsConcluded,
			CreationDate = doc.CreationDate,
			UpdateDate = doc.UpdateDate,
			Status = doc.Status,
		};
		#endregion

		#region Tickets
		/// <summary>
		/// The organization's image is served from the organization's signature-image-file path,
		/// keyed by the organization id instead of an image id.
		/// </summary>
		public TicketModel ToOrganizationsSignatureImageTicketModel(Guid subscriptionId) => new TicketModel
		{
			Location = accessTicketProvider.GetDownloadLink($"/api/organizations/{subscriptionId}/signature-image-file")
		};

		/// <summary>
		/// Links to the mark's image by the mark's id, through the same GetDownloadLink as the
		/// other images.
		/// </summary>
		public TicketModel ToDocumentMarkImageTicketModel(DocumentMark mark) => new TicketModel
		{
			Location = accessTicketProvider.GetDownloadLink($"/api/documents/marks/{mark.Id}/image")
		};
		#endregion

		#region Certificates
		/// <summary>
		/// IsHsm is true whenever the certificate has an HSM key id. The key id itself is not
		/// copied into the model.
		/// </summary>
		public CertificateModel ToModel(Certificate cert) => new CertificateModel
		{
			Id = cert.Id,
			HolderName = cert.HolderName,
			HolderIdentifier = cert.HolderIdentifier,
			IdentifierType = cert.IdentifierType,
			CompanyName = cert.CompanyName,
			CompanyIdentifier = cert.CompanyIdentifier,
			CertificateAuthority = cert.CertificateAuthority,
			Thumbprint = cert.Thumbprint,
			SerialNumber = cert.SerialNumber,
			ValidityStartDate = cert.ValidityStartDate,
			ValidityEndDate = cert.ValidityEndDate,
			IsHsm = cert.HsmKeyId != null,
			TotalUses = cert.TotalUses,
			LastUsedDate = cert.LastUsedDate,
		};

		/// <summary>
		/// A user's certificate: the certificate with the signature image the user chose for it.
		/// </summary>
		public CertificateModel ToModel(CertificateUser certificateUser)
		{
			// certificateUser.Certificate must be loaded. The certificate fields come from the
			// plain overload, and only the signature image id the user chose is added.
			var model = ToModel(certificateUser.Certificate);
			model.SignatureImageId = certificateUser.SignatureImageId;
			return model;
		}
		#endregion

		#region Billing plans
		/// <summary>
		/// The price table and notified e-mails are taken from the caller as given. notifiedEmails
		/// defaults to null when the caller passes none.
		/// </summary>
		public BillingPlanModel ToModel(BillingPlan plan, List<TransactionPriceModel> priceTable, List<string> notifiedEmails = null) => new BillingPlanModel
		{
			Id = plan.Id,
			Name = plan.Name,
			Description = plan.Description,
			IsAvailable = plan.IsAvailable,
			IsPrepaid = plan.IsPrepaid,
			IsDefaultPlan = plan.IsDefaultPlan,
			Price = plan.Price,
			BillingLimit = plan.BillingLimit,
			DisplayOrder = plan.DisplayOrder,
			BlockMode = plan.BlockMode,
			PriceTable = priceTable,
			NotifiedEmails = notifiedEmails,
		};

		/// <summary>
		/// A plan as an organization chooses among them; IsCurrentPlan marks the organization's plan.
		/// </summary>
		public BillingPlanDisplayModel ToModel(BillingPlan plan, Guid? currentBillingPlanId, List<TransactionPriceModel> priceTable)
		{
			// The display model carries fewer fields than BillingPlanModel: it has no billing
			// limit, block mode or notified e-mails. IsCurrentPlan is false when the organization
			// has no plan, because a null id never equals plan.Id.
			var model = ToListModel(plan);
			model.IsCurrentPlan = currentBillingPlanId == plan.Id;
			model.PriceTable = priceTable;
			return model;
		}

		public BillingPlanDisplayModel ToListModel(BillingPlan plan) => new BillingPlanDisplayModel
		{
			Id = plan.Id,
			Name = plan.Name,
			Description = plan.Description,
			IsAvailable = plan.IsAvailable,
			IsPrepaid = plan.IsPrepaid,
			IsDefaultPlan = plan.IsDefaultPlan,
			Price = plan.Price,
			DisplayOrder = plan.DisplayOrder,
		};
		#endregion

		#region Folder accesses
		/// <summary>
		/// Agent may be unloaded. In that case AgentType falls back to the enum's default value and
		/// AgentName to null, while AgentId is still copied. OrganizationRoles carries the access's
		/// SubscriptionRoles.
		/// </summary>
		public FolderAccessModel ToModel(FolderAccess access) => new FolderAccessModel
		{
			Id = access.Id,
			AgentId = access.AgentId,
			AgentType = access.Agent?.Type ?? default,
			AgentName = access.Agent?.Name,
			FolderRoles = access.FolderRoles,
			OrganizationRoles = access.SubscriptionRoles,
		};
		#endregion

		#region Terms of use
		public TermsOfUseModel ToModel(TermsOfUseVersion version, bool isCurrentUsedVersion) => new TermsOfUseModel
		{
			VersionId = version.Id,
			IsCurrentUsedVersion = isCurrentUsedVersion,
		};
		#endregion

		#region Organization users
		/// <summary>
		/// A user of the organization with the roles of their access to it. showNameWarning tells
		/// the caller the name given differs from the user's stored name.
		/// </summary>
		public OrganizationUserModel ToOrganizationUser(User user, Guid subscriptionId, bool showNameWarning = false, bool considerSignerPromotion = true)
		{
			// Finds the user's access to this organization among AppSubscriptions. If there is no
			// such access, or the list is not loaded, the roles and parent roles are passed as
			// null and the user ends up with no role.
			var access = user.AppSubscriptions?.FirstOrDefault(sa => sa.SubscriptionId == subscriptionId);
			return toOrganizationUser(user.Id, user.Name, user.SocialName, user.EmailAddress, user.Identifier, user.ParentId,
				toActiveIdentifierModels(user.Identifiers), access?.Roles, access?.ParentRoles, showNameWarning);
		}

		/// <summary>
		/// A user of the organization as the parent integration lists it.
		/// </summary>
		public OrganizationUserModel ToOrganizationUser(Api.Users.UserModel user, Guid subscriptionId)
		{
			// Same lookup, over the Subscriptions of the API model. SocialName is passed as null,
			// the identifiers are passed as given instead of through toActiveIdentifierModels, and
			// showNameWarning is always false.
			var access = user.Subscriptions?.FirstOrDefault(sa => sa.SubscriptionId == subscriptionId);
			return toOrganizationUser(user.Id, user.Name, null, user.EmailAddress, user.Identifier, user.ParentId,
				user.Identifiers, access?.Roles, access?.ParentRoles, false);
		}

		private static OrganizationUserModel toOrganizationUser(Guid? id, string name, string socialName, string email, string identifier,
			Guid? parentId, IEnumerable<Api.Users.UserIdentifierModel> identifiers, IEnumerable<Roles> roles, IEnumerable<string> parentRoles, bool showNameWarning)
		{
			// A null role list becomes an empty one so the checks below always run. Role is the
			// name of the first role: [Manager, Operator] gives "Manager" and an empty list gives
			// null. The three access flags are each read from the whole list.
			var roleList = roles?.ToList() ?? new List<Roles>();
			return new OrganizationUserModel
			{
				Id = id,
				Name = name,
				SocialName = socialName,
				Email = email,
				Identifier = identifier,
				Identifiers = identifiers,
				ParentId = parentId,
				Role = roleList.Count > 0 ? roleList[0].ToString() : null,
				AccessProfile = new AccessProfileModel
				{
					Administrator = roleList.Contains(Roles.Admin),
					Manager = roleList.Contains(Roles.Manager),
					Operator = roleList.Contains(Roles.Operator),
					ParentRoles = parentRoles?.ToList(),
				},
				ShowNameWarning = showNameWarning,
			};
		}
		#endregion

		#region Signatures info and evidences (DocumentService.SignaturesInfo, .Approve)
		/// <summary>
		/// The signers come already prepared by the caller; only identity and state are read from
		/// the document. In the envelope overload below, file.Document must be loaded.
		/// </summary>
		public DocumentSignaturesInfoModel ToSignaturesInfoModel(Document doc, List<SignerModel> signers) => new()
		{
			Id = doc.Id,
			Name = doc.Name,
			Type = doc.Type,
			IsConcluded = doc.IsConcluded,
			Signers = signers,
		};

		/// <summary>
		/// A file of an envelope: its own id and name, its document's type and state.
		/// </summary>
		public DocumentSignaturesInfoModel ToSignaturesInfoModel(Entities.DocumentFile file, List<SignerModel> signers) => new()
		{
			Id = file.Id,
			Name = file.Name,
			Type = file.Document.Type,
			IsConcluded = file.Document.IsConcluded,
			Signers = signers,
		};

		/// <summary>
		/// The evidences of a signature as the API shows them. The phone number in full, the selfie and the
		/// evidences file (content and download link) only with the permission to view complete evidences.
		/// </summary>
		public Melsano.Signer.Api.Signature.EvidencesModel ToModel(Classes.Dto.SignatureEvidencesModel evidences, string sha256, byte[] bytes,
			bool hasPermissionToViewCompleteEvidences, string downloadLink) => new()
		{
			IpAddress = evidences.IpAddress,
			UserAgent = evidences.UserAgent,
			AuthenticationTypes = evidences.AuthenticationTypes,
			AccountVerifiedEmail = evidences.AccountVerifiedEmail,
			AuthenticatedEmail = evidences.AuthenticatedEmail,
			AuthenticatedPhoneNumberLastDigits = Classes.StringExtensions.LastNDigits(evidences.AuthenticatedPhoneNumber, 4),
			AuthenticatedPhoneNumber = hasPermissionToViewCompleteEvidences ? evidences.AuthenticatedPhoneNumber : null,
			AuthenticatedSelfie = hasPermissionToViewCompleteEvidences && evidences.AuthenticatedSelfie != null
				? new Melsano.Signer.Api.Signature.SelfieModel
				{
					Id = evidences.AuthenticatedSelfie.Id,
					ContentB64 = evidences.AuthenticatedSelfie.ContentB64,
					MimeType = evidences.AuthenticatedSelfie.MimeType,
					ValidationResponse = evidences.AuthenticatedSelfie.ValidationResponse,
				}
				: null,
			AuthenticatedPix = evidences.AuthenticatedPix == null ? null : new Melsano.Signer.Api.Signature.PixAuthenticationModel
			{
				EndToEndId = evidences.AuthenticatedPix.EndToEndId,
				PixKey = evidences.AuthenticatedPix.PixKey,
				PaymentDate = evidences.AuthenticatedPix.PaymentDate,
			},
			AuthenticatedApplication = evidences.AuthenticatedApplication,
			Geolocation = evidences.Geolocation,
			Timestamp = evidences.Timestamp ?? default,
			EvidencesSha256 = sha256,
			Consent = evidences.Consent == null ? null : new Melsano.Signer.Api.Signature.EvidenceConsentModel
			{
				Version = evidences.Consent.Version,
				AcceptedAt = evidences.Consent.AcceptedAt,
				TermsSha256 = evidences.Consent.TermsSha256,
			},
			File = hasPermissionToViewCompleteEvidences ? bytes : null,
			FileTicket = hasPermissionToViewCompleteEvidences ? downloadLink : null,
		};

		/// <summary>
		/// The document of a centralized signing link: no QR code, positioning or signer identifiers shown.
		/// </summary>
		public DocumentInfoModel ToInfoModel(Document doc, string? ipAddress)
			=> ToInfoModel(doc, null, false, AutomaticSignaturePositioningModes.Disabled, false);
		#endregion
	}
}
