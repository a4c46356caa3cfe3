/*
 * Prepares the visual marks for a simple PDF signature, signs an uploaded file with an HSM-held
 * key for fast signatures, and resolves the document, flow action and user behind a signing
 * ticket. createSimpleSignatureMarksAsync reads the current file, collects marks through
 * updateMarksToBeStampedAsync, and then adds the signature image settings to this action's
 * signature marks. applyChangesToDocumentMarks writes mark DTOs back onto the document, updating
 * existing entities by Id and adding the rest. HsmFastSignatureAsync checks permission, signs
 * through hsmSignFileAsync, and creates a document from the signed stream. The three public TSP
 * entry points all call signWithTspAsync and differ only in passing code and state, a session, or
 * neither.
 */
using Melsano.Amplia.Client.Api;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Melsano.Pki.Pdf.Admin;
using Melsano.Pki.Signature;
using Melsano.Scanner.Client.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Account;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.OtherDocument;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Notifications;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Generation;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Util;
using Melsano.Spa.Engine.Api;
using QRCoder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;
public partial class DocumentService
{
	private async Task<List<DocumentMarkDto>> createSimpleSignatureMarksAsync(Document doc, FlowAction flowAction,
		List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions,
		User user, ImageUploadModel initialsImage, SignatureImageUploadModel signatureImageUpload)
	{
		// The stream is used only to count PDF pages below. The first-signature flag is discarded.
		var (file, _) = await getDocumentFileStreamAsync(doc);

		var marksToBeStamped = new List<DocumentMarkDto>();

		// Documents forced to CAdES and non-PDF files skip all mark handling and get an empty
		// list.
		if (!doc.ForceCadesSignature && doc.MimeType == "application/pdf")
		{
			marksToBeStamped = await updateMarksToBeStampedAsync(doc, flowAction, user,
					signaturePositions, signatureInitialsPositions, initialsImage: initialsImage, signatureImage: signatureImageUpload);

			// When visual representation is disabled for the subscription, the collected marks are
			// returned without image or stamping flags.
			bool pdfHasSignaturePageInformation = await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId);
			if (pdfHasSignaturePageInformation)
			{
				// Only signature marks of this flow action are changed. Initials marks and pending
				// marks from other actions keep their values.
				var signatureMarks = marksToBeStamped.Where(m => m.Type == DocumentMarkType.Signature && m.FlowActionId == flowAction.Id);
				var (signatureImage, _, mimeType) = await signatureService.GetSignatureImageContentAsync(
				signatureId: null,
				subscriptionId: doc.SubscriptionId,
				signatureImageUpload: signatureImageUpload,
				user: user);
				foreach (var signatureMark in signatureMarks)
				{
					// Text goes on top unless an image exists with AlignTextOnMiddle true. With no
					// image the result is true, and with AlignTextOnMiddle = true it is false.
					signatureMark.AlignTextOnTop = signatureImage?.AlignTextOnMiddle != true;
					if (signatureImage is not null)
					{
						signatureMark.ImageBlobStorageFolder = BlobStorageFolders.SignatureImages;
						signatureMark.ImageMimeType = mimeType;
						signatureMark.ImageStorageId = signatureImage.ImageStorageId;
						signatureMark.HideSignerInformation = !signatureImage.ShowSignerInformation;
					}
					signatureMark.IsStampedOnCMS = false;
					signatureMark.IsReadyToBeStamped = true;

					if (signatureMark.PageNumber.HasValue)
					{
						// A mark aimed at page 5 of a 3-page PDF has its page number cleared to
						// null.
						if (documentMarkService.GetPdfNumberOfPages(file) < signatureMark.PageNumber.Value)
						{
							signatureMark.PageNumber = null;
						}
					}
				}
			}
		}

		return marksToBeStamped;
	}
	private async Task<(MemoryStream file, bool isFirstSignature)> getDocumentFileStreamAsync(Document doc)
	{
		// The latest CMS version is read from SignedDocuments if it exists, otherwise the original
		// from Documents. isFirstSignature is true only in the second case.
		var fileStorageId = doc.SignedDocument.CMSStorageId ?? doc.FileStorageId;
		var fileBlobFolder = doc.SignedDocument.CMSStorageId == null ? BlobStorageFolders.Documents : BlobStorageFolders.SignedDocuments;
		var isFirstSignature = doc.SignedDocument.CMSStorageId == null;

		var file = await blobStorage.GetStreamAsync(fileBlobFolder, fileStorageId);

		return (file, isFirstSignature);
	}

	/// <summary>
	/// Returns three groups in order: this action's pre-positioned marks that are not yet ready,
	/// marks newly created for the action, and marks that are ready but not yet stamped on the CMS.
	/// It can also save the uploaded initials or signature image as the user's default.
	/// </summary>
	private async Task<List<DocumentMarkDto>> updateMarksToBeStampedAsync(Document doc = null, FlowAction flowAction = null, User user = null, List<DocumentMarkPositionModel> signaturePositions = null, List<DocumentMarkPositionModel> signatureInitialsPositions = null, DocumentMarkPositionModel authenticationStampPosition = null, ImageUploadModel initialsImage = null, SignatureImageUploadModel signatureImage = null)
	{
		List<DocumentMarkDto> actionPrePositionedMarks = new List<DocumentMarkDto>();
		Guid? signRuleUserId = null;
		// Without both doc and flowAction, the pre-positioned list stays empty and signRuleUserId
		// stays null. Mark creation below still runs.
		if (doc is not null && flowAction is not null)
		{
			// Ready marks are left out here and picked up by the pending query, so the two groups
			// cannot share a mark. applyChangesToDocumentMarks later writes DTO changes back by
			// Id.
			actionPrePositionedMarks = doc.DocumentMarks
					.Where(dm => dm.IsPrePositioned && dm.FlowActionId == flowAction.Id && !dm.IsReadyToBeStamped)
					.ToList()
					.ConvertAll(dm => new DocumentMarkDto(dm));

			if (flowAction is SignRule signRule)
			{
				// Duplicates are removed with one of two comparers, chosen by whether the
				// signature type is Automatic.
				IEqualityComparer<DocumentMarkDto> comparer = doc.SignatureType != SignatureTypes.Automatic
						? new DocumentMarkDtoTypeEqualityComparer()
						: new DocumentMarkDtoTypeAndPageNumberEqualityComparer();

				actionPrePositionedMarks = actionPrePositionedMarks.Distinct(comparer).ToList();

				// First throws if user is not among the rule's users, and user must be non-null
				// here.
				signRuleUserId = signRule.SignRuleUsers.First(sru => sru.UserId == user.Id).Id;

				actionPrePositionedMarks.ForEach(m =>
				{
					m.SignRuleUserId = signRuleUserId;
				});
			}

			await documentMarkService.FillPrePositionedMarksInfoAsync(actionPrePositionedMarks, user, initialsImage);
		}

		var newMarks = await documentMarkService.CreateActionMarksAsync(flowAction, user, signRuleUserId, actionPrePositionedMarks, signaturePositions, signatureInitialsPositions, authenticationStampPosition, initialsImage);

		var pendingMarks = new List<DocumentMarkDto>();
		if (doc is not null)
		{
			// Marks already ready but not stamped on the CMS are carried along, so they are
			// stamped in this pass too.
			pendingMarks = doc.DocumentMarks.Where(dm => dm.IsReadyToBeStamped && !dm.IsStampedOnCMS).ToList().ConvertAll(dm => new DocumentMarkDto(dm));
		}

		var saveInitials = initialsImage?.Save ?? false;
		var saveSignature = signatureImage?.Save ?? false;

		if (saveInitials || saveSignature)
		{
			if (saveInitials)
			{
				Melsano.Signer.Api.Users.SignatureInitialsImagePostRequest saveInitialsImageRequest = new()
				{
					ImageStorageId = initialsImage.Id,
					MimeType = initialsImage.ContentType
				};
				// Both image updates use saveChanges: false, so the single SaveChangesAsync below
				// commits them together.
				await signatureInitialsImageService.UpdateAsync(saveInitialsImageRequest, user, saveChanges: false);
			}

			if (saveSignature)
			{
				Melsano.Signer.Api.SignatureImage.SignatureImageUpdateRequest signatureRequest = new()
				{
					ImageStorageId = signatureImage.Id,
					MimeType = signatureImage.ContentType,
					AlignTextOnMiddle = signatureImage.AlignTextOnMiddle,
					ShowSignerInformation = signatureImage.ShowSignerInformation
				};
				await signatureImageService.SetDefaultSignatureImageAsync(signatureRequest, user, saveChanges: false);
			}
			await dbContext.SaveChangesAsync();
		}

		return actionPrePositionedMarks.Concat(newMarks).Concat(pendingMarks).ToList();
	}
	/// <summary>
	/// Se a marca for alterada, recebida do método updateMarksToBeStampedAsync, copiar o conteúdo da marca alterada
	/// para a marca dentro do documento.
	/// </summary>
	/// <param name="doc">Documento a ser assinado</param>
	/// <param name="changedMarks">Marcas alteradas pelo método updateMarksToBeStamped</param>
	private void applyChangesToDocumentMarks(Document doc, List<DocumentMarkDto> changedMarks)
	{
		// A null list is a no-op.
		if (changedMarks is not null)
		{
			foreach (var changedMark in changedMarks)
			{
				if (changedMark.Id is not null)
				{
					// A DTO with an Id must match an existing mark, or the whole apply throws
					// partway. Marks handled before that point keep their changes.
					var mark = doc.DocumentMarks.FirstOrDefault(dm => dm.Id == changedMark.Id) ??
						throw new Exception($"The mark {changedMark.Id} was not found on the document {doc.Id}");
					mark.IsReadyToBeStamped = changedMark.IsReadyToBeStamped;
					mark.IsStampedOnCMS = changedMark.IsStampedOnCMS;
					mark.ImageBlobStorageFolder = changedMark.ImageBlobStorageFolder;
					mark.ImageStorageId = changedMark.ImageStorageId;
					mark.ImageMimeType = changedMark.ImageMimeType;
					mark.SignRuleUserId = changedMark.SignRuleUserId;
					mark.HideSignerInformation = changedMark.HideSignerInformation;
					mark.AlignTextOnTop = changedMark.AlignTextOnTop;
				}
				else
				{
					// A DTO without an Id is treated as a new mark and added to the document.
					doc.DocumentMarks.Add(changedMark.ToDocumentMark());
				}
			}
		}
	}

	public async Task<HsmFastSignatureResponse> HsmFastSignatureAsync(HsmFastSignatureRequest request, ClaimsPrincipal claims)
	{
		// This check sits outside the try, so a permission failure propagates instead of becoming
		// an unsuccessful response.
		await requireRootPermissionIfUserAsync(claims, Permissions.Signature);
		try
		{
			var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);
			var (fileStream, marks, docKey) = await hsmSignFileAsync(request.File, request.CertificateId, request.HsmPin, request.UserTimeZoneOffset, title: request.Title, isFastSignature: true, subscription: subscription);

			List<DocumentMarkDto> signatureMarks = new List<DocumentMarkDto>();
			// marks is null when the file had no signature positions, so the document is created
			// with an empty mark list.
			if (marks != null)
			{
				signatureMarks.Add(marks);
			}
			var doc = await this.CreateDocFromFastSignatureAsync(fileStream, request.File, subscription, folder, request.FolderId, request.NewFolderName, claims, signatureMarks, docKey, request.NotifiedEmails, request.NotifiedEmailsData, request.Title);

			// Notifications not yet sent for the new document are queued.
			enqueueNotSentNotifications(doc);

			return new HsmFastSignatureResponse
			{
				ValidationResults = null,
				Success = true,
				DocumentId = doc.Id

			};
		}
		catch (ValidationException vex)
		{
			// Only ValidationException is turned into a response. Any other exception propagates.
			return new HsmFastSignatureResponse
			{
				ValidationResults = mc.ToModel(vex.ValidationResults),
				Success = false,
				DocumentId = null
			};
		}
	}

	private async Task<(MemoryStream fileStream, DocumentMarkDto marksFromRepresentation, string uploadFileDocKey)> hsmSignFileAsync(SignatureFileModel file, Guid certificateId, string hsmPin,
		int? userTimeZoneOffset, JsonStandardPkis? pki = null, string title = null, bool isFastSignature = false, Melsano.Signer.Site.Entities.Subscription subscription = null)
	{
		// HSM signing is refused when HSM is disabled in configuration.
		if (!hsmConfig.Enabled)
		{
			throw exception.Api(ErrorCodes.HsmNotConfiguredForClient);
		}

		var user = business.UserAgent();
		CertificateUser certificateUser = await certificateRepository.SelectByIdUserAsync(certificateId, user);
		var certificate = certificateUser.Certificate;
		// The certificate must carry an HSM key id; without it no private key can be resolved.
		if (string.IsNullOrEmpty(certificate.HsmKeyId))
		{
			throw exception.Api(ErrorCodes.HsmCertificateKeyNotAssociatedWithThisCertificate);
		}

		var certificateContent = await certificateService.GetHsmCertificateContentAsync(certificate);
		var cert = CertificateUtilities.DecodePKCertificateExternal(certificateContent, exception);

		// The decoded certificate is paired with the HSM private key, which is obtained using the
		// PIN.
		var certificateWithKey = new PKCertificateWithKey(cert, certificateService.GetHsmPrivateKey(certificate, hsmPin));

		MemoryStream fileStream;
		// Fast signatures process the upload and return its document key. Otherwise the file is
		// read from the Uploads folder and the key is null.
		var (docStream, uploadFileDocKey) = isFastSignature ? await this.processUploadedFileAsync(file, null, null, subscription?.Id) : (await this.blobStorage.GetStreamAsync(BlobStorageFolders.Uploads, file.Id), null);

		// Only the first signature position becomes a mark. Any further positions are ignored for
		// this signature.
		var signatureMark = file.SignaturePositions?.Any() == true ? new DocumentMarkDto(DocumentMarkType.Signature, file.SignaturePositions.First()) : null;

		(fileStream, _, _) = await setSignaturesAndAuthenticationMarksAsync(docStream, user, file);

		var completedSignature = await signatureService.SignFileWithCertificateAsync(
			fileStream,
			file.ContentType,
			true,
			signatureMark,
			certificateWithKey,
			user,
			userTimeZoneOffset,
			signatureImage: certificateUser.SignatureImage,
			title: title, pki: pki,
			subscription: subscription,
			signatureImageFile: file.SignatureImage,
			signatureType: this.getDefaultFastSignatureType());

		// The usage count is incremented and saved only after SignFileWithCertificateAsync
		// returns. If signing throws, the count is unchanged.
		certificateService.IncrementCertificateUse(certificate);
		await dbContext.SaveChangesAsync();

		return (completedSignature.SignedFile, signatureMark, uploadFileDocKey);
	}

	public async Task<CompleteSignatureResponse> SignWithTspAsync(TrustServiceProviderSignRequest request, string ipAddress)
	{
		// This path passes code and state from the request and no session.
		return await this.signWithTspAsync(request, request.Code, request.State, null, ipAddress);
	}
	public async Task<CompleteSignatureResponse> SignWithTspSessionAsync(TrustServiceProviderSessionSignRequest request, string ipAddress)
	{
		// This path passes only the request's session.
		return await this.signWithTspAsync(request, null, null, request.Session, ipAddress);
	}
	public async Task<CompleteSignatureResponse> SignWithTspActiveSessionAsync(TrustServiceProviderActiveSessionSignRequest request, string ipAddress)
	{
		// This path passes neither code, state nor session.
		return await this.signWithTspAsync(request, null, null, null, ipAddress);
	}
	private async Task<(Document doc, FlowAction flowAction, User flowActionUser)> resolveTicketSignerAsync(string ticket,
	  Guid? flowActionId, Guid? documentId, string key, string ipAddress)
	{

		// A multi-action ticket maps flow action ids to single-action tickets. The requested
		// flowActionId must be present in that map, or the call fails with
		// InvalidFlowActionTicket.
		if (this.flowActionTicketProvider.IsMultiActionTicket(ticket))
		{
			var multiTicketData = await this.flowActionTicketProvider.DecodeMultiAsync(ticket, true);
			if (!flowActionId.HasValue || !multiTicketData.Tickets.TryGetValue(flowActionId.Value, out var singleActionTicket))
			{
				throw this.exception.Api(ErrorCodes.InvalidFlowActionTicket);
			}

			var decodedSingleActionTicket = await this.flowActionTicketProvider.DecodeAsync(singleActionTicket, true);

			// documentId must have a value on this path, or .Value throws.
			var documentFromMultiAct =  await this.documentRepository.SelectByIdAsync(documentId.Value, false, true);
			// FirstOrDefault yields null if the document has no action with this id.
			var multiActFlowAction = documentFromMultiAct.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);

			return (documentFromMultiAct, multiActFlowAction, this.flowActionService.GetActionUser(multiActFlowAction, decodedSingleActionTicket.RuleUserId));
		}

		// For a single-action ticket, the document is found by key and IP address, and the flow
		// action by the id stored in the ticket.
		var ticketData = await this.flowActionTicketProvider.DecodeAsync(ticket, true);

		var doc = await this.documentRepository.SelectByKeyAsync(key, ipAddress, true, false, false, true);

		var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == ticketData.FlowActionId);

		return (doc, flowAction, this.flowActionService.GetActionUser(flowAction, ticketData.RuleUserId));
	}
}
