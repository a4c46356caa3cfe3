/*
 * Runs a participant's electronic signature from two entry points. The authenticated route finds
 * the document by id and takes the current user. The public route finds it by key and resolves the
 * flow action and acting user from a decoded ticket. Both pass into one private method, which
 * rejects documents that are not signable and checks that the action is pending for the user. It
 * then builds the evidences and hands off to the sealing step, which either signs with the
 * certificate or prepares marks and then completes the action.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// A participant's electronic signature (written from the documents controller's routes, the
/// signature core of DocumentService.CertificateSignature/.SignatureCompletion and the older piece's electronicSignatureAsync): the
/// authentication the action requires is checked and kept as evidences, then the document is
/// sealed with the site's electronic signature certificate (simple signatures only stamp their
/// marks) and the action completes.
/// </summary>
public partial class DocumentService
{
    public async Task ElectronicSignatureAsync(Guid id, ElectronicSignatureRequest request, string ipAddress)
    {
        var doc = await documentRepository.SelectByIdAsync(id);
        var user = business.UserAgent();
        // The flow action must belong to the loaded document; an id from another document ends in
        // FlowActionNotFound.
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);

        // No ticket and notifications enabled: this is the authenticated path.
        await electronicSignatureAsync(doc, flowAction, user, request, ipAddress, null, false);
    }

    public async Task PublicElectronicSignatureAsync(string key, PublicElectronicSignatureRequest request, string ipAddress)
    {
        var doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
        // The ticket supplies both the flow action and, for sign rules, which rule user is acting.
        var ticketData = await flowActionTicketProvider.DecodeAsync(request.Ticket);
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == ticketData.FlowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        await electronicSignatureAsync(doc, flowAction, user, request, ipAddress, ticketData, request.DisableNotifications);
    }

    private async Task electronicSignatureAsync(Document doc, FlowAction flowAction, User user, BaseElectronicSignatureRequest request,
        string ipAddress, FlowActionDto.FlowActionTicketDto ticket, bool disableNotifications)
    {
        // The document's state is checked in a fixed order: canceled, then expired, then paused.
        // The first match decides the error.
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
        flowActionService.ValidateIsPendingForUser(flowAction, user);
        // Blocked signer positions are rejected before any authentication step runs.
        await RejectSignerPositionsIfBlockedAsync(doc, request.SignaturePositions, request.SignatureInitialsPositions);

        // Sealing only happens once evidences were built; if validation throws, the document is
        // left untouched.
        var evidences = await validateElectronicSignatureAndGenerateEvidencesAsync(flowAction, user, request, ipAddress, ticket, doc);

        // No user time zone offset, and no override for pending action notifications, on this
        // path.
        await sealElectronicallyAsync(doc, flowAction, user, request.SignaturePositions, request.SignatureInitialsPositions,
            request.InitialsImage, request.SignatureImage, null, evidences, disableNotifications, null);
    }

    /// <summary>
    /// The signature itself once the signer is authenticated: simple signatures only stamp their marks, the others
    /// seal the file with the site's electronic signature certificate; then the action completes with the evidences.
    /// </summary>
    private async Task sealElectronicallyAsync(Document doc, FlowAction flowAction, User user, List<DocumentMarkPositionModel> signaturePositions,
        List<DocumentMarkPositionModel> signatureInitialsPositions, ImageUploadModel initialsImage, SignatureImageUploadModel signatureImage,
        int? userTimeZoneOffset, SignatureEvidencesModel evidences, bool disableNotifications, bool? disablePendingActionNotifications)
    {
        // Only one branch runs. Certificate signatures fill completedSignature and certThumbprint;
        // simple signatures fill marksToBeStamped. The other values stay null and are passed on
        // that way.
        CompletedDocumentSignatureDto completedSignature = null;
        string certThumbprint = null;
        List<DocumentMarkDto> marksToBeStamped = null;

        if (doc.SignatureType != SignatureTypes.Simple)
        {
            var certificate = await electronicSignatureCertificateService.GetCertificateAsync();
            completedSignature = await SignDocWithCertificateAsync(doc, flowAction.Id, signaturePositions,
                signatureInitialsPositions, certificate, user, userTimeZoneOffset, true, null, initialsImage,
                false, signatureImage);
            // The thumbprint is kept as the Base64 text of the certificate's SHA-256 thumbprint.
            certThumbprint = Convert.ToBase64String(certificate.Certificate.ThumbprintSHA256);
        }
        else
        {
            marksToBeStamped = await createSimpleSignatureMarksAsync(doc, flowAction, signaturePositions,
                signatureInitialsPositions, user, initialsImage, signatureImage);
        }

        // The event is recorded before completion, so it is logged even if completion later fails.
        await business.AddEventAsync(EventTypes.DocumentElectronicallySigned, doc, user,
            $"Document electronically signed by {user.Name} (UserId: {user.Id}, ActionId: {flowAction.Id})");

        await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, certThumbprint, evidences,
            disableNotifications, disablePendingActionNotifications, marksToBeStamped);
    }
}
