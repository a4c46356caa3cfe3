/*
 * Checks a session's face image against Datavalid V3 face validation for the session's CPF and
 * turns the returned similarity into a verification result on the session. A DatavalidSession
 * record is built before the request and filled in as the call succeeds or fails. In the finally
 * block it always gets a registered transaction and is added to the db context, so failed calls
 * are recorded too; saving is not done here. HTTP 422 rejections end with a MissingImage or
 * BadImage result and no exception. Other failures are rethrown after the status code or timeout
 * is noted.
 */
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Api.Validation;
using Melsano.Datavalid.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;

public class DatavalidFaceIdentityVerificationService(ILogger<DatavalidFaceIdentityVerificationService> logger,
    IOptions<BioConfig> bioConfig,
    IOptions<DatavalidOptions> datavalidOptions,
    ICombProvider combProvider,
    IDatavalidService datavalidService,
    BioSessionsRepository bioSessionsRepository,
    TransactionService transactionService,
    TransactionLimitingService transactionLimitingService,
    AppDbContext dbContext) : BrazilianFaceIdentityVerificationServiceBase
{
    public override FaceIdentityVerificationProviders Provider => FaceIdentityVerificationProviders.Datavalid;

    public override void EnsureProviderEnabled()
    {
        datavalidOptions.Value.CheckEnabled();
    }

    public override async Task ProcessFaceIdentityVerificationAsync<T>(Subscription sub, T bioSession, BlobModel faceImage)
    {
        // This repeats the CPF rule from PrepareSession as a guard, because the CPF is the key
        // sent to Datavalid.
        if (!bioSession.SubjectIdentifier.IsValidCpfExact())
        {
            throw new InvalidOperationException();
        }

        // If the limit check throws, no blob has been stored and no DatavalidSession is added.
        await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.DatavalidFaceValidationV3);

        var datavalidSession = new DatavalidSession()
        {
            Id = combProvider.Create(),
            BioSession = bioSession,
            Cpf = bioSession.SubjectIdentifier
        };

        var preparedImage = IdentityVerificationFaceImagePreparer.PrepareForDatavalidFaceValidationV3(faceImage);
        // The prepared image is stored before the request, so it is kept even when the call later
        // fails.
        datavalidSession.PreparedImage = await bioSessionsRepository.StoreDataBlobV1Async(bioSession, BioSessionDataBlobTypes.IdentityVerificationFaceImage, preparedImage.Content, preparedImage.ContentType);

        try
        {
            // The request tag is the DatavalidSession id, which ties the outbound request to this
            // record.
            var response = await datavalidService.ValidateFaceV3Async(datavalidSession.Cpf, new FaceValidationRequestV3
            {
                BiometriaFace = new Datavalid.Api.Validation.RequestFields.FaceAnswer
                {
                    Base64 = preparedImage.Content,
                    Formato = DatavalidFormatFromMimeType(preparedImage.ContentType),
                }
            }, requestTag: datavalidSession.Id.ToString());
            // Processed becomes true only once a response arrives; the finally block uses it as
            // the transaction flag and to decide whether to derive a result.
            datavalidSession.Processed = true;
            datavalidSession.FaceBiometricsAvailable = response.BiometriaFace?.Disponivel;
            if (response.BiometriaFace?.Disponivel == true)
            {
                datavalidSession.FaceBiometricsSimilarity = response.BiometriaFace.Similaridade;
            }
        }
        catch (DatavalidException e) when (e.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            datavalidSession.HttpErrorCode = (int)e.StatusCode;
            // Violation codes are stored comma-joined, so codes A and B become "A,B"; an empty or
            // null list stores null.
            datavalidSession.Violations = e.Violations?.Count > 0 ? string.Join(",", e.Violations.ConvertAll(v => v.Code)) : null;

            // One specific violation code maps to MissingImage, and any other 422 violation maps
            // to BadImage.
            if (e.Violations?.Any(v => v.Code == "DV040") == true)
            {
                bioSession.FaceIdentityVerificationResult = FaceIdentityVerificationResults.MissingImage;
            }
            else
            {
                bioSession.FaceIdentityVerificationResult = FaceIdentityVerificationResults.BadImage;
            }

            logger.LogError(e, "Datavalid violations occurred while validating face identity on BioSession = {BioSession}, DatavalidSession = {DatavalidSession}", bioSession.Id, datavalidSession.Id);
            // The finally block still runs after this return: the transaction is registered with
            // Processed false, and the result set here is kept because the finally block only
            // overwrites it when Processed is true.
            return;
        }
        catch (DatavalidException e)
        {
            datavalidSession.HttpErrorCode = (int)e.StatusCode;
            throw;
        }
        catch (HttpRequestException e)
        {
            // StatusCode is nullable and stays null when no HTTP response was received.
            datavalidSession.HttpErrorCode = (int?)e.StatusCode;
            throw;
        }
        catch (TaskCanceledException)
        {
            // A cancelled task is recorded as a timeout and then rethrown.
            datavalidSession.TimedOut = true;
            throw;
        }
        finally
        {
            // The transaction is registered on every path, including failures and an unsupported
            // mime type, with Processed telling success apart.
            datavalidSession.Transaction = transactionService.RegisterDatavalidFaceValidationV3(datavalidSession.Processed);

            if (datavalidSession.Processed)
            {
                // Available biometrics lead to a similarity-based result; false or null
                // availability leads to MissingImage.
                bioSession.FaceIdentityVerificationResult = datavalidSession.FaceBiometricsAvailable == true ?
                    ResultFromSimilarity(sub, datavalidSession.FaceBiometricsSimilarity.GetValueOrDefault()) : FaceIdentityVerificationResults.MissingImage;
            }

            await dbContext.DatavalidSessions.AddAsync(datavalidSession);
        }
    }

    /// <summary>
    /// Matching ignores case, and image/jpg and image/jpeg both map to JPG. An unknown type throws
    /// inside the try block, so the finally block still records an unprocessed session.
    /// </summary>
    private static FaceAnswerFormats DatavalidFormatFromMimeType(string mimeType)
    {
        return mimeType.ToLower() switch
        {
            "application/pdf" => FaceAnswerFormats.PDF,
            "image/jpeg" => FaceAnswerFormats.JPG,
            "image/png" => FaceAnswerFormats.PNG,
            "image/jpg" => FaceAnswerFormats.JPG,
            _ => throw new InvalidOperationException("Invalid image mime type: " + mimeType),
        };
    }

    /// <summary>
    /// Each threshold falls back to config on its own when the subscription value is null. With
    /// thresholds of 0.9 and 0.7, a similarity of 0.95 gives Good, 0.8 gives Uncertain and 0.5
    /// gives NoMatch.
    /// </summary>
    private FaceIdentityVerificationResults ResultFromSimilarity(Subscription sub, float similarity)
    {
        if (similarity >= (sub.DatavalidGoodMatchMinLevel ?? bioConfig.Value.DatavalidGoodMatchMinLevel))
            return FaceIdentityVerificationResults.Good;
        else if (similarity >= (sub.DatavalidUncertainMatchMinLevel ?? bioConfig.Value.DatavalidUncertainMatchMinLevel))
            return FaceIdentityVerificationResults.Uncertain;

        return FaceIdentityVerificationResults.NoMatch;
    }
}
