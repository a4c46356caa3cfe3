/*
 * Handles the holder-facing steps of certificate issuing. It authenticates a subject against an
 * order by its issue keys, returns an already issued certificate for reinstall, prepares an
 * issuing session, and starts issuing by producing an agreement document and its hash to be
 * signed. Both public operations call authenticateSubjectAsync first. They then check the order's
 * state, biometric status and PEP screening before apiSessionProvider creates a session whose
 * token is returned as State. Starting issuing validates the order and request, decodes the CSR,
 * writes an unsigned agreement to the Temp blob folder, hashes it, and records CSR, agreement id
 * and hash in an issuing session.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using System;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Orders.Adss;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    /// <summary>
    /// Returns a null order to mean "stop here", either because no order has the number or because
    /// it has no ProtectedIssueKey2. Callers test the order before touching the authentication
    /// result, so the (null, null) case never dereferences a null result.
    /// </summary>
    private async Task<(SubjectAuthenticationResult AuthenticationResult, Order Order)> authenticateSubjectAsync(
        SubjectOperationRequest request)
    {
        // Get the order
        var order = await orderRepository.SelectByNumberAsync(request.OrderNumber);

        // Check if the order exists
        if (order is null)
        {
            logger.LogDebug(
                $"Validating authentication failed because order {request.OrderNumber} was not found");

            // The failure result is returned with a null order, so both callers map this case to
            // their own failure code and do not pass this result on.
            return (new SubjectAuthenticationResult
            {
                Failure = SubjectAuthenticationFailures.OrderNotFoundOrNotWaitingIssue
            }, null);
        }

        if (string.IsNullOrEmpty(order.ProtectedIssueKey2))
        {
            // Can't validate identity since we don't have the data
            return (null, null);
        }
        // IssueKey1 is demanded only when the order uses it under the DisableIssueKey1 setting;
        // IssueKey2 is not checked here.
        if (order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1) && string.IsNullOrEmpty(request.IssueKey1))
        {
            business.AddModelError("IssueKey1", "IssueKey1 is required");
        }

        // Model errors collected above are enforced before any authentication attempt is made, so
        // a missing IssueKey1 never reaches validateAuthenticateOrderAndUpdateLockAsync.
        business.EnsureValidModel();

        // Try to authenticate
        var authenticationResult = await validateAuthenticateOrderAndUpdateLockAsync(
            order, request.IssueKey1, request.IssueKey2);
        // The result may still be unsuccessful; callers read its Success flag.
        return (authenticationResult, order);
    }

    /// <summary>
    /// Returns the certificate and stored private key id only for an issued order with a stored key
    /// on Software or Cloud media. Every order-state failure reports OrderInvalidOrNotFound; only
    /// the logs tell the reasons apart.
    /// </summary>
    public async Task<PublicReinstallCertificateResponse> PublicReinstallCertificateAsync(
        PublicReinstallCertificateRequest request)
    {
        var response = new PublicReinstallCertificateResponse();

        var (authenticationResult, order) = await authenticateSubjectAsync(request);
        if (order is null)
        {
            response.Failure = PublicReinstallCertificateFailures.OrderInvalidOrNotFound;
            return response;
        }
        // The authentication result is attached before Success is checked, so failed attempts also
        // return it to the caller.
        response.AuthenticationResult = authenticationResult;
        if (!authenticationResult.Success)
        {
            response.Failure = PublicReinstallCertificateFailures.InvalidAuthenticationInfo;
            return response;
        }

        if (!order.IsIssued)
        {
            logger.LogDebug(
                $"Certificate reinstall failed because order {request.OrderNumber} has not been issued");

            response.Failure = PublicReinstallCertificateFailures.OrderInvalidOrNotFound;
            return response;
        }
        if (string.IsNullOrEmpty(order.CertificatePrivateKeyId))
        {
            logger.LogDebug(
                $"Certificate reinstall failed because order {request.OrderNumber} has no stored private key");

            response.Failure = PublicReinstallCertificateFailures.OrderInvalidOrNotFound;
            return response;
        }
        // For example, an order with Adss key media stops here even when issued and holding a
        // private key id.
        if (order.KeyMediaType is not KeyMediaTypes.Software and not KeyMediaTypes.Cloud)
        {
            logger.LogDebug(
                $"Certificate reinstall failed because order {request.OrderNumber} key media type is not {KeyMediaTypes.Software} neither {KeyMediaTypes.Cloud}");

            response.Failure = PublicReinstallCertificateFailures.OrderInvalidOrNotFound;
            return response;
        }

        // The certificate is fetched from Amplia by the order's stored certificate id, and its
        // content is returned with the order's key and validity details.
        var certificate = await ampliaService.GetCertificateAsync(
            order.AmpliaCertificateId!.Value, true);
        response.CertificateContent = certificate.Content;
        response.KeyMediaType = order.KeyMediaType;
        response.PrivateKeyId = order.CertificatePrivateKeyId;
        response.HolderName = order.Holder.Name;
        response.AuthorityName = order.RegistrationAuthority.Name;
        response.CertificateValidityStart = order.CertificateValidityStartDate;
        response.CertificateValidityEnd = order.CertificateValidityEndDate;
        return response;
    }

    /// <summary>
    /// Accepts only an unissued order in WaitingIssue whose biometric status is acceptable and
    /// whose holder needs no presential validation. It then opens an issue preparation session and
    /// fills the response from the order and its format service.
    /// </summary>
    public async Task<PrepareCertificateIssuingResponse2> PrepareCertificateIssuingBySubjectAsync(
        PrepareCertificateIssuingRequest request)
    {
        var response = new PrepareCertificateIssuingResponse2();

        var (authenticationResult, order) = await authenticateSubjectAsync(request);
        if (order is null)
        {
            response.Failure = PrepareCertificateIssuingFailures.OrderNotFoundOrIncorrectlyAuthenticated;
            return response;
        }
        response.AuthenticationResult = authenticationResult;
        if (!authenticationResult.Success)
        {
            response.Failure = PrepareCertificateIssuingFailures.InvalidAuthenticationInfo;
            return response;
        }
        // An already issued order gets the specific OrderIsNoLongerWaitingIssue failure; other
        // status mismatches reuse the generic failure below.
        if (order.IsIssued)
        {
            logger.LogDebug(
                $"Certificate issue preparation failed because order {request.OrderNumber} has already been issued");

            response.Failure = PrepareCertificateIssuingFailures.OrderIsNoLongerWaitingIssue;
            return response;
        }
        if (order.Status != OrderStatus.WaitingIssue)
        {
            logger.LogDebug(
                $"Certificate issue preparation failed because order {request.OrderNumber} is not waiting issue");

            response.Failure = PrepareCertificateIssuingFailures.OrderNotFoundOrIncorrectlyAuthenticated;
            return response;
        }

        // Biometry validation
        if (order is BrazilOrder brazilOrder && brazilOrder.GetResolvedNorletraPSBioStatus() is not null
            and not (BiometricCollectionStatus.Ok or BiometricCollectionStatus.OkPreliminary or BiometricCollectionStatus.NotRequired))
        {
            // The pattern passes when the resolved status is null or is Ok, OkPreliminary or
            // NotRequired; any other value fails. Orders that are not BrazilOrder skip this check
            // entirely.
            logger.LogDebug(
                $"Certificate issue preparation failed because order {request.OrderNumber} does not have Norletra PSBio status ok or ok preliminary");

            response.Failure = PrepareCertificateIssuingFailures.OrderNotFoundOrIncorrectlyAuthenticated;
            return response;
        }

        // Check if the holder is PEP and requires presential validation
        bool isHolderPep = await queryHolderRequiresPresentialValidationAsync(order);
        // For a Presential issue type no PEP query is made and this is false.
        if (isHolderPep)
        {
            logger.LogDebug(
                $"Certificate issue preparation failed because the holder of order {request.OrderNumber} requires presential validation (issue type: {order.IssueType})");

            response.Failure = PrepareCertificateIssuingFailures.PresentialValidationRequired;
            return response;
        }

        if (order.KeyMediaType == KeyMediaTypes.Adss)
        {
            // The registration's UserId goes into the preparation session; for other media it is
            // null.
            response.AdssUserRegistration = await adssService.CheckUserRegistrationAsync(
                flavourService.GetDefaultAdssUserId(order));
        }

        var (session, sessionSecurityToken) = apiSessionProvider.CreateIssuePreparationSession(
            order.Number,
            order.KeyMediaType,
            response.AdssUserRegistration?.UserId);

        // Fill other details
        response.AuthorityName = order.RegistrationAuthority.Name;
        response.AuthorityCnpj = order.RegistrationAuthority.Cnpj;
        response.KeySize = order.Type.KeySize;
        response.KeyMediaType = order.KeyMediaType;
        response.CertificateFormat = order.CertificateFormat;
        response.CertificateType = order.Type.Name;
        response.NonExportableKey = order.Type.NonExportableKey;
        response.HolderEmailAddress = order.Holder.EmailAddress;
        response.HolderPhone = order.Holder.Phone;
        response.State = sessionSecurityToken;
        // ExpiresIn is the number of milliseconds from now until the session's ExpiresOn.
        response.ExpiresIn = timeProvider.GetMillisecondsUntil(session.ExpiresOn);

        // For orders not issued by CSR both IssueByCsr and RequireCsr keep their defaults;
        // otherwise a CSR is required unless one was pre-uploaded.
        if (order.Type.IssueByCsr)
        {
            response.IssueByCsr = true;
            response.RequireCsr = !order.CsrPreUploaded;
        }

        // Fill some format-specific data
        return certificateFormatServiceProvider.GetService(order.CertificateFormat)
            .FillPrepareCertificateIssuingResponse(request, order, response);
    }

    /// <summary>
    /// Validation throws before any agreement or session is created. The private key id is set only
    /// on this in-memory order and only when the start succeeded; this method does not save the
    /// order.
    /// </summary>
    private async Task<StartCertificateIssuingResponse> startCertificateIssuingAsync(
        Order order, StartCertificateIssuingRequest request)
    {
        validateStartCertificateIssuing(order, request);

        // Start
        var response = await performStartCertificateIssuingAsync(order, request);

        if(response.Success)
            order.CertificatePrivateKeyId = request.PrivateKeyId;

        return response;
    }

    /// <summary>
    /// Maps Presential to false and every other issue type to true.
    /// </summary>
    private static bool requiresPresentialIssueTypeForPep(IssueTypes issueType)
    {
        // True for every issue type except Presential. Only presential issuing skips PEP
        // screening.
        return issueType != IssueTypes.Presential;
    }

    private async Task ensureIssueTypeAllowedForHolderAsync(Order order, IssueTypes issueType)
    {
        // The single case throws only when screening applies, the order is a BrazilOrder and
        // IsHolderPepAsync reports a PEP holder. Any other order passes, as does a Presential
        // issue type.
        switch(requiresPresentialIssueTypeForPep(issueType))
        {
            case true when order is BrazilOrder brazilOrder && await pepService.IsHolderPepAsync(brazilOrder):
                throw new ApiException(ErrorCodes.InvalidIssueType,
                    $"Issue type {issueType} is not allowed for this holder, presential validation is required");
        }
    }

    private async Task<bool> queryHolderRequiresPresentialValidationAsync(Order order)
    {
        bool shouldScreen = requiresPresentialIssueTypeForPep(order.IssueType);
        // The && short-circuits, so QueryAndSaveHolderPepAsync is never called for Presential
        // orders.
        return shouldScreen && await pepService.QueryAndSaveHolderPepAsync(order);
    }

    private async Task ensurePepHolderIssuedPresentiallyAsync(Order order)
    {
        // This is the throwing form of the check that PrepareCertificateIssuingBySubjectAsync
        // reports as a PresentialValidationRequired failure.
        bool requiresPresential = await queryHolderRequiresPresentialValidationAsync(order);
        if (requiresPresential)
        {
            throw new ApiException(ErrorCodes.InvalidIssueType,
                $"Order {order.Number} with issue type {order.IssueType} cannot be issued because the holder requires presential validation");
        }
    }

    private void validateStartCertificateIssuing(Order order, StartCertificateIssuingRequest request)
    {
        // Liveness is checked first, so a liveness failure is raised before the biometric and
        // device checks.
        ValidateLivenessSucceededOrBypassed(order);

        // Biometry validation
        if (order is BrazilOrder brazilOrder && brazilOrder.GetResolvedNorletraPSBioStatus() is not null
            and not (BiometricCollectionStatus.Ok or BiometricCollectionStatus.OkPreliminary or BiometricCollectionStatus.NotRequired))
        {
            // This applies the same biometric rule as the preparation step, but raises
            // InvalidOrderStatus instead of returning a failure.
            throw new ApiException(ErrorCodes.InvalidOrderStatus,
                $"Certificate issue preparation failed because order {order.Id} does not have Norletra PSBio status ok or ok preliminary");
        }

        // All four device fields are recorded as model errors before EnsureValidModel runs, so
        // every missing field is reported in one response.
        if(order.KeyMediaType == KeyMediaTypes.Cloud)
        {
            // Require a crypto device
            if(!request.CryptoDeviceProvider.HasValue)
            {
                business.AddModelError(nameof(request.CryptoDeviceProvider), "The crypto device provider is required");
            }
            if(string.IsNullOrEmpty(request.CryptoDeviceSerialNumber))
            {
                business.AddModelError(nameof(request.CryptoDeviceSerialNumber), "The crypto device serial number is required");
            }
            if(string.IsNullOrEmpty(request.CryptoDeviceManufacturer))
            {
                business.AddModelError(nameof(request.CryptoDeviceManufacturer), "The crypto device manufacturer is required");
            }
            if(string.IsNullOrEmpty(request.CryptoDeviceModel))
            {
                business.AddModelError(nameof(request.CryptoDeviceModel), "The crypto device model is required");
            }
        }
        
        // Check model errors
        business.EnsureValidModel();

        // Runs after model validation, so a request with missing fields fails on those before the
        // CA configuration is looked at.
        ensureAmpliaCaIsConfigured(order);
    }

    /// <summary>
    /// adssUserId and adssKeyId default to null and are only stored in the issuing session.
    /// </summary>
    private async Task<StartCertificateIssuingResponse> performStartCertificateIssuingAsync(Order order,
        StartCertificateIssuingRequest request, string adssUserId = null, string adssKeyId = null)
    {
        // Decode CSR and compute the public key hash
        var (csrObj, publicKeyHash, decodeError) = await DetermineOrAlterCsrAsync(order, request.Csr, request.CsrFileName);
        // A CSR decode error is returned as the response itself, so no agreement or session is
        // created for it.
        if (decodeError is not null)
            return decodeError;

        // Generate unsigned agreement
        CryptoDeviceInfo? cryptoDeviceInfo = order.KeyMediaType == KeyMediaTypes.Cloud
            ? new CryptoDeviceInfo(
                request.CryptoDeviceProvider!.Value,
                request.CryptoDeviceManufacturer,
                request.CryptoDeviceModel,
                request.CryptoDeviceSerialNumber.Crop(Order.CryptoDeviceSerialNumberMaxLength))
            : null;
        // Device info exists only for Cloud media, where validation already required a provider.
        // The serial number is cropped to Order.CryptoDeviceSerialNumberMaxLength before going
        // into the agreement and the session.
        var (agreementId, hash) = await generateUnsignedAgreementAndHashAsync(
            order, publicKeyHash, cryptoDeviceInfo);

        // Save information about the issuing in state to verify later
        var (session, sessionSecurityToken) = apiSessionProvider.CreateIssuingSession(
            order.Number, csrObj.GetPemEncoded(), agreementId, hash, cryptoDeviceInfo,
            adssUserId, adssKeyId);

        // The client receives the hash to sign, the digest algorithm OID, a download link to the
        // pending agreement by id, and the session token.
        return new StartCertificateIssuingResponse
        {
            ToSignHash = hash,
            DigestAlgorithm = Constants.AgreementSignatureDigestAlgorithm.Oid,
            AgreementUrl = accessTicketProvider.GetDownloadLink($"/api/pending-agreements/{agreementId}"),
            State = sessionSecurityToken,
            ExpiresIn = timeProvider.GetMillisecondsUntil(session.ExpiresOn),
        };
    }

    private void ensureAmpliaCaIsConfigured(Order order)
    {
        if(ampliaHelperService.GetAmpliaCaId(order.RegistrationAuthority.CertificationAuthority) is null)
        {
            throw new ApiException(ErrorCodes.CaNotConfiguredWithAmpliaException,
                "Unable to start a certificate on CA that has not been configured with Amplia");
        }
    }

    /// <summary>
    /// Chooses one of three ways to fill the Temp blob for the agreement: copy the signed
    /// validation agreement, generate a holder-only agreement, or fill blanks in the signed
    /// validation agreement. It then hashes whatever ended up there.
    /// </summary>
    private async Task<(Guid AgreementId, byte[] Hash)> generateUnsignedAgreementAndHashAsync(
        Order order, string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo)
    {
        var agreementId = Guid.NewGuid();

        // Caldenia copies the signed validation agreement unchanged, so the public key hash and
        // device info are not written into it. This path is taken only when
        // SignedValidationAgreementStorageId is set.
        if (appConfig.Value.DocumentGenerator == DocumentGenerators.Caldenia
            && order.SignedValidationAgreementStorageId is not null)
        {
            // The blob is copied under the new agreementId, so the hash below is of the unchanged
            // signed validation agreement.
            await blobStorage.CopyAsync(BlobStorageFolders.SignedValidationAgreements,
                order.SignedValidationAgreementStorageId.Value, BlobStorageFolders.Temp, agreementId);
        }
        else if (order.SignedValidationAgreementStorageId is null) // HOLDER ONLY ISSUE
        {
            // The id generated inside replaces the one created above, so in this branch the first
            // Guid is never used as a blob name.
            agreementId = await generateHolderOnlyAgreementAsync(order, publicKeyHash, cryptoDeviceInfo);
        }
        else
        {
            using (var streamIn = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedValidationAgreements, order.SignedValidationAgreementStorageId.Value))
            using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, agreementId))
            {
                // Reads the signed validation agreement and writes a copy with the public key hash
                // and device info filled in to the new Temp blob.
                documentGenerator.FillAgreementBlanks(publicKeyHash, cryptoDeviceInfo, streamIn, stream);
            }
        }

        byte[] hash;
        // The hash is taken by reopening the Temp blob after the writing streams above have been
        // disposed, so it covers the completed document.
        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, agreementId))
        {
            // The same digest algorithm is reported to the client as DigestAlgorithm, so the hash
            // and the algorithm id agree.
            hash = Constants.AgreementSignatureDigestAlgorithm.ComputeHash(stream);
        }

        return (agreementId, hash);
    }

    private async Task<Guid> generateHolderOnlyAgreementAsync(Order order, string publicKeyHash,
        CryptoDeviceInfo? cryptoDeviceInfo)
    {
        var agreementId = Guid.NewGuid();
        // Generation runs inside the default culture context, which is disposed together with the
        // write stream when the block ends.
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, agreementId))
        {
            await documentGenerator.GenerateValidationAgreementUnsignedAsync(
                order, stream, publicKeyHash, cryptoDeviceInfo);
        }

        return agreementId;
    }
}
