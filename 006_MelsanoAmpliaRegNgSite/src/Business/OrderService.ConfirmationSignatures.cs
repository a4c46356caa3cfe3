/*
 * Runs two workflows on an order: two-phase PAdES signing of its confirmation PDFs (the dossier
 * and the signed validation agreement), and the start and completion of its video conference.
 * StartConfirmationSignaturesAsync checks the agent certificate and computes a to-sign hash for
 * each PDF. It keeps each signer's transfer data in the Temp blob folder and returns the hashes
 * with an API session that holds the transfer-data ids. CompleteConfirmationSignaturesAsync takes
 * that session back, joins the client signatures with the stored transfer data, writes the signed
 * PDFs and approves the order, so it must follow a start call. StartVideoConferenceAsync checks
 * prerequisites, opens a numbered conference, clears face/liveness state and prior conference
 * files, and returns Jitsi join data; CompleteVideoConferenceAsync checks documents and face
 * results, then marks the related validation steps done.
 */
using DigestAlgorithmAndValueModel = Melsano.AmpliaRegNg.Api.DigestAlgorithmAndValueModel;
using Hangfire;
using iTextSharp.text;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay;
using Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Text.RegularExpressions;
using AccessTicketProviderExtensions = Melsano.Spa.Engine.Services.AccessTicketProviderExtensions;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;

namespace Melsano.AmpliaRegNg.Site.Business;

/// <summary>
/// Defines the order service.
/// </summary>
public partial class OrderService : IOrderService
{
    /// <summary>
    /// Starts the signature of the confirmation pdfs
    /// </summary>
    public async Task<StartConfirmationSignaturesResponse> StartConfirmationSignaturesAsync(Order order, StartConfirmationSignaturesRequest request, bool allowForceApprove)
    {
        // Checks that the order can be confirmed; allowForceApprove is passed through to that
        // check unchanged.
        validateConfirmationSignatures(order, allowForceApprove);

        // When the order changed after its dossier was signed, a fresh dossier is generated into
        // Temp and later stored as an additional dossier; otherwise the already stored dossier is
        // signed again.
        bool regenerateDossier = order.HasChangesAfterDossierSignature;

        Guid dossierId;
        
        if (regenerateDossier)
        {
            dossierId = await generateDossierToTempAsync(order);
        }
        else
        {
            // With no regeneration a stored dossier id is expected; if DossierStorageId is null,
            // reading Value throws InvalidOperationException.
            dossierId = order.DossierStorageId!.Value;
        }

        Stream dossier;
        DigestAlgorithmAndValue dossierToSignHash;
        Guid dossierTransferDataId;

        // The folder must match where the id came from: Temp for a dossier generated just above,
        // OrderDossier otherwise. Each stream is disposed before the next PDF is opened.
        using (dossier = await blobStorage.OpenReadAsync(regenerateDossier ? BlobStorageFolders.Temp : BlobStorageFolders.OrderDossier, dossierId))
        {
            (dossierToSignHash, dossierTransferDataId) = await startPdfSignatureAsync(request.AgentCertificate, dossier, requestContext.GetUserAgent().Identifier);
        }

        // The validation agreement is always signed from its existing stored copy, so the order
        // must already have one.
        Guid agreementId = order.SignedValidationAgreementStorageId!.Value;

        DigestAlgorithmAndValue agreementToSignHash;
        Guid agreementTransferDataId;

        using (dossier = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedValidationAgreements, agreementId))
        {
            (agreementToSignHash, agreementTransferDataId) = await startPdfSignatureAsync(request.AgentCertificate, dossier, requestContext.GetUserAgent().Identifier);
        }
        
        // The session carries both transfer-data ids and the regeneration flag, which the complete
        // step reads back as AgreementTransferDataId, DossierTransferDataId and DossierRegerated;
        // the first tuple item is discarded.
        var (_, apiSession) = apiSessionProvider.CreateConfirmationSignaturesSession(order.Number, agreementTransferDataId, dossierTransferDataId, regenerateDossier);

        // Persists any changes the context tracks before the response is built.
        await dbContext.SaveChangesAsync();

        // For a regenerated dossier the download link points at the pending-dossiers route and the
        // name is AdditionalDossier with ".pdf" appended; otherwise the order's stored dossier
        // route and the Dossier name are used.
        return new StartConfirmationSignaturesResponse
        {
            AgreementToSign = new FileToSign
            {
                Hash = mc.ToModel(agreementToSignHash),
                File = new FileModel
                {
                    Id = agreementId,
                    ContentType = "application/pdf",
                    Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/validation/agreement"),
                    Name = fileNames.Value.Agreement
                }
            },
            DossierToSign = new FileToSign
            {
                Hash = mc.ToModel(dossierToSignHash),
                File = new FileModel
                {
                    Id = dossierId,
                    ContentType = "application/pdf",
                    Location = accessTicketProvider.GetDownloadLink(regenerateDossier ? $"/api/pending-dossiers/{dossierId}" : $"/api/orders/{order.Number}/dossier"),
                    Name = regenerateDossier ? $"{fileNames.Value.AdditionalDossier}.pdf" : fileNames.Value.Dossier
                }
            },
            State = apiSession
        };
    }

    /// <summary>
    /// Finishes the signature of the confirmation pdfs
    /// </summary>
    public async Task CompleteConfirmationSignaturesAsync(
        Order order,
        ConfirmationSignaturesSession session,
        CompleteConfirmationSignaturesRequest request,
        bool allowForceApprove)
    {
        // The same checks run again because the order may have changed between the start and
        // complete requests.
        validateConfirmationSignatures(order,  allowForceApprove);

        // The dossier is finished first, using the transfer data saved under the session's id.
        byte[] dossierBytes = await completePdfSignatureAsync(request.DossierSignature, session.DossierTransferDataId);

        // A regenerated dossier gets a new id in OrderAdditionalDossier and leaves the original
        // dossier and its id untouched; otherwise the signed bytes overwrite the stored dossier
        // under its existing id.
        if (session.DossierRegerated)
        {
            Guid dossierId = Guid.NewGuid();
            await blobStorage.PutAsync(BlobStorageFolders.OrderAdditionalDossier, dossierId, dossierBytes);
            order.AdditionalDossierStorageId = dossierId;
        }
        else
        {
            await blobStorage.PutAsync(BlobStorageFolders.OrderDossier, order.DossierStorageId!.Value, dossierBytes);
        }

        byte[] agreementBytes = await completePdfSignatureAsync(request.AgreementSignature, session.AgreementTransferDataId);

        // The signed agreement replaces the stored agreement under the same storage id.
        await blobStorage.PutAsync(BlobStorageFolders.SignedValidationAgreements, order.SignedValidationAgreementStorageId!.Value, agreementBytes);

        var orderStatusTransitionDesc = new OrderStatusTransitionDescDto
        {
            Description = request.Description,
        };

        // Records the request description as an event on the order before the approval is applied.
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderPhysicalDocumentsDescriptionAdded, order, request.Description, null);

        // Notifications are built here but enqueued only after the save below, so if the save
        // throws, no notification is scheduled.
        var (holderNotification, agentNotification) = await setOrderApprovedAndGetNotificationAsync(order, orderStatusTransitionDesc);

        order.ConfirmationDate = timeProvider.Now;
        await UpdateAndSaveOrderAsync(order);

        // Either notification may be null, in which case it is skipped.
        holderNotification?.Enqueue(jobScheduler);
        agentNotification?.Enqueue(jobScheduler);
    }

    /// <summary>
    /// Decodes the raw certificate bytes and delegates to the overload that takes a PKCertificate.
    /// </summary>
    private async Task<(DigestAlgorithmAndValue, Guid)> startPdfSignatureAsync(byte[] certificate, Stream pdfStream, string expectedIdentifier)
    {
        var pkCertificate = PKCertificate.Decode(certificate);

        return await startPdfSignatureAsync(pkCertificate, pdfStream, expectedIdentifier);
    }

    private async Task<(DigestAlgorithmAndValue, Guid)> startPdfSignatureAsync(PKCertificate pkCertificate, Stream pdfStream, string expectedIdentifier)
    {
        // The identifier read from the certificate must be non-empty and equal, ignoring case, to
        // the identifier of the requesting user agent.
        string certificateIdentifier = getLoginCertificateIdentifier(pkCertificate);

        if (string.IsNullOrEmpty(certificateIdentifier) || !string.Equals(certificateIdentifier, expectedIdentifier, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new ApiException(ErrorCodes.CertificateSignerMismatch, "The given certificate does not belong to the expected signer");
        }

        // A certificate without a KeyUsage extension is accepted; one that has it must include
        // NonRepudiation.
        if (pkCertificate.KeyUsage.HasValue && !pkCertificate.KeyUsage.Value.HasFlag(KeyUsage.NonRepudiation))
        {
            throw new ApiException(ErrorCodes.CertificateNotSuitableForSigning, "The given certificate is not suitable for signing documents");
        }

        var padesSigner = startPades();
        padesSigner.SetPdfToSign(pdfStream);
        padesSigner.SetSigningCertificate(pkCertificate);

        // The signer returns the digest the client must sign and transfer data needed to finish
        // later. The transfer data is kept in Temp under a new id so a later request can complete
        // the signature.
        DigestAlgorithmAndValue toSignHash = padesSigner.GetToSignHash(out byte[] transferData);

        Guid transferDataId = Guid.NewGuid();
        await blobStorage.PutAsync(BlobStorageFolders.Temp, transferDataId, transferData);

        return (toSignHash, transferDataId);
    }

    private string getLoginCertificateIdentifier(PKCertificate certificate)
    {
        // LoginFlavour overrides Flavour when set. Only Brazil, Paraguay and CaboVerde map to a
        // service; any other value throws NotSupportedException.
        Flavours flavour = appConfig.Value.LoginFlavour ?? appConfig.Value.Flavour;

        IFlavourService flavourService = flavour switch
        {
            Flavours.Brazil => serviceProvider.GetRequiredService<BrazilFlavourService>(),
            Flavours.Paraguay => serviceProvider.GetRequiredService<ParaguayFlavourService>(),
            Flavours.CaboVerde => serviceProvider.GetRequiredService<CaboVerdeFlavourService>(),
            _ => throw new NotSupportedException()
        };

        return flavourService.GetCertificateIdentifier(certificate);
    }

    private async Task<byte[]> completePdfSignatureAsync(byte[] signature, Guid transferDataId)
    {
        // Loads the transfer data saved by startPdfSignatureAsync; the signature must be over the
        // hash returned in that same call.
        byte[] transferData = await blobStorage.GetAsync(BlobStorageFolders.Temp, transferDataId);

        var padesSigner = startPades();
        padesSigner.SetPreComputedSignature(signature, transferData);
        // ComputeSignature runs after SetPreComputedSignature and before GetPadesSignature, whose
        // bytes callers store as the signed PDF.
        padesSigner.ComputeSignature();

        return padesSigner.GetPadesSignature();
    }

    private async Task<Guid> generateDossierToTempAsync(Order order)
    {
        // Each call writes to a new Temp id, so earlier generated dossiers are not overwritten.
        Guid dossierId = Guid.NewGuid();

        using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, dossierId))
        {
            // The dossier is generated inside a context created from the configured default
            // culture; it is disposed once the document is written.
            using (generalConfig.Value.GetDefaultCultureInfo().CreateContext(null))
            {
                await documentGenerator.GenerateDossierAsync(order, stream, null);
            }
        }

        return dossierId;
    }

    /// <summary>
    /// Stores the signed dossier under a new id and points DossierStorageId at it. It also marks
    /// DossierSignature done, stamps ValidationDate and clears the flag that
    /// StartConfirmationSignaturesAsync reads to decide on regeneration.
    /// </summary>
    private async Task completeDossierSignatureAsync(Order order, byte[] signature, Guid transferDataId)
    {
        byte[] dossierBytes = await completePdfSignatureAsync(signature, transferDataId);

        Guid dossierId = Guid.NewGuid();
        await blobStorage.PutAsync(BlobStorageFolders.OrderDossier, dossierId, dossierBytes);

        order.DossierStorageId = dossierId;
        order.SetCompletedValidationStep(OrderValidationSteps.DossierSignature);
        order.ValidationDate = timeProvider.Now;
        order.HasChangesAfterDossierSignature = false;
    }

    /// <summary>
    /// Builds a pending dossier entry served from the pending-dossiers route, named with Dossier
    /// rather than AdditionalDossier.
    /// </summary>
    private FileToSign getPendingDossierToSign(Guid dossierId, DigestAlgorithmAndValueModel hash)
    {
        return new FileToSign
        {
            Hash = hash,
            File = new FileModel
            {
                Id = dossierId,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/pending-dossiers/{dossierId}"),
                Name = fileNames.Value.Dossier
            }
        };
    }

    /// <summary>
    /// Builds a pending agreement entry served from the pending-agreements route under the
    /// Agreement file name.
    /// </summary>
    private FileToSign getPendingAgreementToSign(Guid agreementId, DigestAlgorithmAndValueModel hash)
    {
        return new FileToSign
        {
            Hash = hash,
            File = new FileModel
            {
                Id = agreementId,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/pending-agreements/{agreementId}"),
                Name = fileNames.Value.Agreement
            }
        };
    }

    /// <summary>
    /// Start the video conference session of the given order
    /// </summary>
    public async Task<StartVideoConferenceResponse> StartVideoConferenceAsync(Order order, User user)
    {
        EnsureOrderDataIsEditable(order);

        // Only orders issued via video conference can start one.
        if (order.IssueType != IssueTypes.ViaVideoConference)
        {
            throw new ApiException(ErrorCodes.InvalidOperationForOrder, $"Order {order.Id} cannot start video conference with issue type {order.IssueType}");
        }

        bool requiresPreValidationPhoto = this.requiresPreValidationPhoto(order);
        // The pre-validation gate applies only if the order's required steps include it. Those
        // steps depend on the SAF setting and on holder email validation, and a null list counts
        // as not required.
        bool hasPreValidationStep = order.RequiredValidationSteps(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled)?.Contains(OrderValidationSteps.PreValidation) == true;
        if (hasPreValidationStep && !order.CompletedValidationSteps.Contains(OrderValidationSteps.PreValidation))
        {
            throw new ApiException(ErrorCodes.UnableToStartVideoConferenceBeforeFinishingPreValidation, $"Cannot start the video conference of order {order.Id} before concluding the pre-validation");
        }

        if (isSafPendingBeforeVideoConference(order))
        {
            throw new ApiException(ErrorCodes.UnableToStartVideoConferenceBeforeFinishingSafValidation, $"Cannot start the video conference of order {order.Id} before concluding the SAF validation step");
        }

        // The index is per order: the highest existing index plus one, or 1 when none exist
        // because a null max becomes 0. Example: indexes 1 and 2 exist, so the new one gets 3.
        int currentIndex = await dbContext.VideoConferences.Where(vc => vc.OrderId == order.Id).MaxAsync(vc => (int?)vc.Index) ?? 0;
        var videoConference = new VideoConference()
        {
            Id = combProvider.Create(),
            CreationDate = timeProvider.Now,
            Order = order,
            User = user,
            Index = currentIndex + 1
        };
        // The new conference becomes the active one; the completion step later sets its EndDate.
        order.ActiveVideoConference = videoConference;

        await dbContext.VideoConferences.AddAsync(videoConference);

        // Orders needing face authentication during the conference reset that state; others clear
        // the liveness result and the liveness session references instead.
        if (order.RequiresVideoConferenceFaceAuthentication)
        {
            resetFaceAuthentication(order);
        }
        else
        {
            order.LivenessSucceeded = false;
            order.LivenessBypassed = false;
            // null out regular face-authentication session
            order.LivenessSessionId = null;
            order.LivenessLastAttemptId = null;
            order.LivenessLastImageStorageId = null;
        }
        // A new conference voids earlier VideoConference and DossierSignature completions, so both
        // must be done again.
        order.RemoveCompletedValidationStep(OrderValidationSteps.VideoConference);

        order.RemoveCompletedValidationStep(OrderValidationSteps.DossierSignature);

        var videoConferenceFilesToDelete = await holderRepository.SelectVideoConferenceFilesAsync(order.HolderId);

        // When a pre-validation photo is required it is kept; every other video conference file of
        // the holder is removed.
        if (requiresPreValidationPhoto)
        {
            videoConferenceFilesToDelete = videoConferenceFilesToDelete.Where(hf =>
                hf.TypeCode !=
                HolderFileTypes.PreValidationPhoto.GetCode()).ToList()
                ;
        }

        dbContext.RemoveRange(videoConferenceFilesToDelete);

        // Brazil orders reset their bio status only when no pre-validation photo is required.
        if (order is BrazilOrder brazilOrder && !requiresPreValidationPhoto)
        {
            await ResetNorletraPSBioStatusAsync(brazilOrder, false, false);
        }


        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.VideoConferenceStarted, order, $"VideoConference: {videoConference.Id}, Index: {videoConference.Index}", null);

        await UpdateAndSaveOrderAsync(order);


        // Blob contents are deleted only after the database changes above are saved.
        videoConferenceFilesToDelete.ForEach(f => blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, f.Id));

        return new StartVideoConferenceResponse
        {
            VideoConferenceInfo = getVideoConferenceInfo(true, user.Id, videoConference, videoConference.User!.Name, true),
            Quiz = quizService.GetRandomQuiz(order.Holder, 6)
        };
    }

    private VideoConferenceInfo getVideoConferenceInfo(bool moderator, Guid userId, VideoConference videoConference, string displayName, bool getJoinLink = false)
    {
        // The room is built from the site name, a hyphen and the active conference number. Spaces
        // then become hyphens, and anything other than ASCII letters, digits or hyphens is
        // removed; for example "Reg Site!-3" becomes "Reg-Site-3".
        string room = Util.GetVideoconferenceRoomSiteName(generalConfig.Value.SiteName) + '-' + videoConference.Order.GetActiveVideoConferenceNumber();
        room = room.Replace(" ", "-");
        room = Regex.Replace(room, @"[^a-zA-Z0-9-]", "");

        // The token carries the moderator flag, room and user id and is signed with the private
        // key from the Jitsi settings.
        string jwtToken = JaaSJwtBuilder.Builder(jitsiConfig.Value.Issuer)
            .WithDefaults(moderator, room, userId)
            .WithApiKey(jitsiConfig.Value.ApiKey)
            .WithAppID(jitsiConfig.Value.AppId)
            .SignWith(jitsiConfig.Value.GetPrivateKey());

        // Clients receive the room prefixed with the AppId, while the token is issued for the bare
        // room name.
        var result = new VideoConferenceInfo()
        {
            Id = videoConference.Id,
            Domain = jitsiConfig.Value.Domain,
            Room = jitsiConfig.Value.AppId + "/" + room,
            JwtToken = jwtToken,
            DisplayName = displayName
        };

        if (getJoinLink)
        {
            // With OTP configured for video conferences, the join link holds an OTP session token.
            // Otherwise it holds an access ticket for the user-acceptance route of the active
            // conference number.
            if (otpConfig.Configured(OtpPurposes.VideoConference))
            {
                // build the otp join link
                var (_, otpToken) = apiSessionProvider.CreateOtpSession(videoConference.Order, OtpPurposes.VideoConference);
                result.JoinLink = Util.GetOrderVideoconferenceOtpJoinLink(generalConfig.Value.GetSiteUri().ToString(), videoConference.Order, otpToken);
            }
            else
            {
                // build the join link with an access ticket
                var joinToken = accessTicketProvider.Issue($"/api/orders/{videoConference.Order.Number}/video-conference/{videoConference.Order.GetActiveVideoConferenceNumber()}/user-acceptance");
                result.JoinLink = Util.GetOrderVideoConferenceJoinLink(generalConfig.Value.GetSiteUri().ToString(), videoConference.Order, joinToken);
            }
        }

        return result;
    }

    /// <summary>
    /// Complete the video conference session of the given order
    /// </summary>
    public async Task CompleteVideoConferenceAsync(Order order, CompleteVideoConferenceRequest request)
    {
        EnsureOrderDataIsEditable(order);

        var holderFiles = await holderRepository.SelectFilesByHolderIdAsync(order.HolderId);

        // Completion requires at least one pre-validation photo among the holder's files.
        if (!holderFiles.Any(hf => hf.Type == HolderFileTypes.PreValidationPhoto.ToString()))
        {
            throw new ApiException(ErrorCodes.UnableToFindVideoConferenceDocuments, $"Unable to find video conference documents in order {order.Id}");
        }

        if (order.Type.BiometricsStepEnabled)
        {
            // For P7 certificates with physical collection, Biometry is marked done only when the
            // bio status is Completed or Checking. The order must be a BrazilOrder here, since the
            // null-forgiving access throws otherwise; every other biometric order type gets
            // Biometry at once.
            if (order.Type.Format == CertificateFormats.P7 &&
                orderConfig.Value.BiometricCollectionType == BiometricCollectionTypes.Physical)
            {
                var norletraPSOrder = order as BrazilOrder;
                var norletraBioStatus = norletraPSOrder!.GetResolvedNorletraPSBioStatus();
                if (norletraBioStatus is BiometricCollectionStatus.Completed or BiometricCollectionStatus.Checking)
                {
                    order.SetCompletedValidationStep(OrderValidationSteps.Biometry);
                }
            }
            else
            {
                order.SetCompletedValidationStep(OrderValidationSteps.Biometry);
            }
        }

        // The early notification is built before the checks below but enqueued only after the
        // save, so a failed check or save sends nothing.
        var earlyKey2Notification = GetEarlyKey2NotificationIfConfigured(order);

        ValidateLivenessSucceededOrBypassed(order);

        // The face-authentication check applies only when the conference requires it, yet the
        // FaceAuthentication step is marked done in both cases.
        if (order.RequiresVideoConferenceFaceAuthentication && !order.FaceAuthenticationSucceeded)
        {
            throw new ApiException(ErrorCodes.UnableToFindVideoConferenceDocuments, $"Cannot complete the video conference of order {order.Id} before the holder's face is authenticated");
        }

        order.SetCompletedValidationStep(OrderValidationSteps.FaceAuthentication);

        order.SetCompletedValidationStep(OrderValidationSteps.VideoConference);
        // Expects an active conference, normally set by StartVideoConferenceAsync; a null one
        // throws here.
        order.ActiveVideoConference!.EndDate = timeProvider.Now;

        await UpdateAndSaveOrderAsync(order);

        earlyKey2Notification?.Enqueue(jobScheduler);
    }
}
