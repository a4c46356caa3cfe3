using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using System.Security.Cryptography;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// A participant's signature with their own certificate, in two steps (written from the callers:
/// the documents controller's signature routes, the batch signature job and the Telrivik callback):
/// the start prepares the document's current file and returns the hash the participant's key signs;
/// the completion puts that signature into the file and completes the participant's action.
/// </summary>
public partial class DocumentService
{
    public async Task<StartSignatureResponse> StartDocumentSignatureAsync(Guid id, StartSignatureRequest request)
    {
        var doc = await documentRepository.SelectByIdAsync(id);
        return await StartDocumentSignatureAsync(doc, request, business.UserAgent(), false);
    }

    public async Task<StartSignatureResponse> StartPublicDocumentSignatureAsync(string key, PublicStartSignatureRequest request, string ipAddress)
    {
        var doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
        var ticketData = await flowActionTicketProvider.DecodeAsync(request.Ticket);
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == ticketData.FlowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        return await startDocumentSignatureAsync(doc, flowAction, user, request);
    }

    public async Task<StartSignatureResponse> StartDocumentSignatureAsync(Document doc, StartSignatureRequest request, User user, bool isPublic = false)
    {
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);

        return await startDocumentSignatureAsync(doc, flowAction, user, request);
    }

    private async Task<StartSignatureResponse> startDocumentSignatureAsync(Document doc, FlowAction flowAction, User user, BaseStartSignatureRequest request)
    {
        var certificate = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);
        ValidateStartSignature(doc, flowAction, certificate, user);
        await RejectSignerPositionsIfBlockedAsync(doc, request.SignaturePositions, request.SignatureInitialsPositions);

        var (file, isFirstSignature) = await getDocumentFileStreamAsync(doc);

        // The marks of this action are stamped with the signature: the signature mark goes in the
        // signature's visual representation, the others into the file before a first signature.
        var marksToBeStamped = await updateMarksToBeStampedAsync(doc, flowAction, user, request.SignaturePositions,
            request.SignatureInitialsPositions, null, request.InitialsImage, request.SignatureImage);
        DocumentMarkDto signatureMark = null;
        if (await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId) && doc.NotaryType == null)
        {
            signatureMark = marksToBeStamped.FirstOrDefault(m => m.Type == DocumentMarkType.Signature);
        }
        if (isFirstSignature && !doc.ForceCadesSignature && doc.MimeType == "application/pdf")
        {
            file = await signatureService.EditFileBeforeFirstSignatureAsync(doc, file, marksToBeStamped, certificate);
        }
        applyChangesToDocumentMarks(doc, marksToBeStamped);

        var callbackArgument = new SignatureCallbackArgument
        {
            DocumentId = doc.Id,
            FlowActionId = flowAction.Id,
            IsFirstSignature = isFirstSignature,
            SignedDocumentTimestamp = doc.SignedDocument.Date.ToString("o"),
        };

        var response = await signatureService.StartSignatureAsync(file, doc.MimeType, certificate, user, null, signatureMark,
            callbackArgument, isFirstSignature, request.UserTimeZoneOffset, doc.NumberOfExtraPagesToNotarize,
            flowAction: flowAction, forceCadesSignature: doc.ForceCadesSignature, subscription: doc.Subscription,
            notaryTypes: doc.NotaryType, signatureImageUpload: request.SignatureImage, signatureType: doc.SignatureType,
            securityContextId: doc.SecurityContextId, timestampEnabled: doc.TimestampEnabled);

        // The marks stamped with the signature are kept only once the start succeeded.
        if (response.Success)
        {
            await dbContext.SaveChangesAsync();
        }
        return response;
    }

    /// <summary>
    /// Whether the participant may sign with this certificate (written from its callers, the
    /// certificate signatures): the document can still be signed, the action is pending for the
    /// participant, and a participant with an identifier presents a certificate carrying it (the
    /// check the terms of use signature makes).
    /// </summary>
    public void ValidateStartSignature(Document doc, FlowAction flowAction, PKCertificate certificate, User user)
    {
        if (doc.IsCanceled)
        {
            throw exception.Api(ErrorCodes.OperationCanceled);
        }
        if (doc.IsExpired)
        {
            throw exception.Api(ErrorCodes.OperationExpired);
        }
        if (doc.IsPaused)
        {
            throw exception.Api(ErrorCodes.PausedDocumentDeniesOperation);
        }
        if (flowAction == null)
        {
            throw exception.Api(ErrorCodes.FlowActionNotFound);
        }
        flowActionService.ValidateIsPendingForUser(flowAction, user);

        var defaultIdentifier = user.GetDefaultIdentifier();
        var handler = identifierHandlerProvider.GetHandlerOfType(defaultIdentifier?.Type);
        var identifier = handler.GetIdentifierFromPkCertificate(certificate);
        bool identifierMatched = defaultIdentifier?.Value == user.Identifier && handler.TrustCertificateWhenIdentifierAbsent && string.IsNullOrEmpty(identifier);
        if (!string.IsNullOrEmpty(user.Identifier) && !identifierMatched && identifier != user.Identifier)
        {
            throw exception.Api(handler.MismatchErrorCode, new { certificateIdentifier = identifier, userIdentifier = user.Identifier });
        }
    }

    /// <summary>
    /// The file the next signature signs (the Telrivik session's start calls it): the original for
    /// a first signature, else the last signed file; the flag tells a first signature, on which the
    /// caller prepares the PDF as DocumentService.CertificateSignature does.
    /// </summary>
    public async Task<(bool IsFirstSignature, MemoryStream File)> GetNextFileToSignAsync(Document doc)
    {
        var (file, isFirstSignature) = await getDocumentFileStreamAsync(doc);
        return (isFirstSignature, file);
    }

    /// <summary>
    /// The evidences with the consent the signer gave (written from its caller, the trust service
    /// provider signature).
    /// </summary>
    private static SignatureEvidencesModel withConsent(SignatureEvidencesModel evidences, SignatureConsentModel consent)
    {
        evidences.Consent = consent;
        return evidences;
    }

    public Task<CompleteSignatureResponse> CompleteDocumentSignatureAsync(Document doc, CompleteSignatureRequest request, string ipAddress, bool isPublic = false)
    {
        var dto = new CompleteSignatureDto
        {
            Document = doc,
            User = isPublic ? null : business.UserAgent(),
            CallbackArgumentToken = request.Token,
            Signature = request.Signature,
        };
        return completeDocumentSignatureAsync(dto, null, request.Evidences, ipAddress, request.DisableNotifications);
    }

    public Task<CompleteSignatureResponse> CompleteDocumentSignatureAsync(Document doc, CompleteSignatureRequest request, SignatureEvidencesModel evidences,
        bool isPublic, User user, bool notificationsEnabled = true)
    {
        var dto = new CompleteSignatureDto
        {
            Document = doc,
            User = user,
            CallbackArgumentToken = request.Token,
            Signature = request.Signature,
        };
        return completeDocumentSignatureAsync(dto, evidences, null, null, !notificationsEnabled);
    }

    public Task<CompleteSignatureResponse> CompleteDocumentSignatureAsync(CompleteSignatureDto dto)
        => completeDocumentSignatureAsync(dto, null, null, null, false);

    /// <summary>
    /// The evidences are the caller's (a batch's) or, when the client sent its own, built by the
    /// site's evidences builder once the participant is known.
    /// </summary>
    private async Task<CompleteSignatureResponse> completeDocumentSignatureAsync(CompleteSignatureDto dto, SignatureEvidencesModel evidences,
        SignatureEvidencesFromClientModel clientEvidences, string ipAddress, bool disableNotifications)
    {
        var doc = dto.Document;
        var (response, completed) = await signatureService.CompleteSignatureAsync(dto);
        if (!response.Success)
        {
            return response;
        }

        // The signature belongs to the document and action it was started for.
        exception.Assert(completed.CallbackArgument.DocumentId == doc.Id, ErrorCodes.DocumentNotFound);
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == completed.CallbackArgument.FlowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
        var user = dto.User ?? (flowAction is Entities.Signer signer ? signer.User : business.UserAgent());
        flowActionService.ValidateIsPendingForUser(flowAction, user);
        if (evidences == null && clientEvidences != null)
        {
            evidences = await GetSignatureEvidencesModelAsync(clientEvidences, ipAddress, null, user, flowAction);
        }

        var signedFile = completed.Content as MemoryStream ?? completed.Content.ToMemoryStream();
        var (signatureValue, signingCertificate) = readLastSignature(signedFile.ToArray(), doc);
        var completedSignature = new CompletedDocumentSignatureDto
        {
            SignedFile = new MemoryStream(signedFile.ToArray()),
            SignatureHash = Convert.ToBase64String(SHA256.HashData(signatureValue)),
            Certificate = signingCertificate,
        };

        await business.AddEventAsync(EventTypes.DocumentSigned, doc, user, $"Document signed by {user.Name} (ActionId: {flowAction.Id})");
        await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user,
            Convert.ToBase64String(signingCertificate.ThumbprintSHA256), evidences, disableNotifications,
            signedViaTelrivik: dto.SignedViaTelrivik);

        return response;
    }

    /// <summary>
    /// The value and certificate of the newest signature of a signed file (PAdES for PDFs, XAdES for
    /// XML, CAdES otherwise or when forced), as the server's own signatures read them.
    /// </summary>
    private static (byte[] SignatureValue, PKCertificate Certificate) readLastSignature(byte[] signed, Document doc)
    {
        if (!doc.ForceCadesSignature && doc.MimeType == "application/pdf")
        {
            var last = PadesSignature.Open(signed).Signers.Last();
            return (last.Signer.SignatureValue, last.Signer.SigningCertificate);
        }
        if (!doc.ForceCadesSignature && Constants.MimeTypes.Xml.Contains(doc.MimeType))
        {
            var last = new XmlSignatureLocator(signed).GetSignatures().Last();
            return (last.SignatureValue, last.SigningCertificate);
        }
        var cades = CadesSignature.Open(signed).Signers.Last();
        return (cades.SignatureValue, cades.SigningCertificate);
    }
}
