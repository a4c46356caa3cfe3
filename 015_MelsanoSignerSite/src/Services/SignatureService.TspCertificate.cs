using Melsano.Cloudhub.ClientCore;
using Melsano.Cloudhub.Client;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Cades;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Pki.Xml;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using System.IO;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using System.Security.Cryptography.X509Certificates;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Controllers;
using Newtonsoft.Json;
using System.Web;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Signer.Site.Business.CloudCertificates;
using Melsano.Signer.Site.Configuration;
using Melsano.Cloudhub.Api;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Signer.Site.Services.CloudSignatureSession;

namespace Melsano.Signer.Site.Services
{
    using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
    public partial class SignatureService
    {

        public async Task<(PKCertificateWithKey certificate, bool sessionOpened, DateTime? reusedSessionOpenedAtUtc, CloudSignatureSessionHandle openedSession)> GetTspCertificateAsync(string code, string state, string encodedSession,
            Guid? subscriptionId = null, Guid? userId = null, string provider = null, bool sessionEnabled = false, bool keepSessionActive = false, int durationMinutes = 0,
        string clientSessionId = null, string clientSessionKey = null, bool viaCloudhub = false)
        {
            // This lets the request through if either backend is enabled. Each path below then
            // checks the backend it actually uses.
            if (!trustServicesConfig.Value.Enabled && !cloudhubConfig.Value.IsCloudhubEnabled())
            {
                throw exception.Api(ErrorCodes.InvalidSettings);
            }

            // A saved session is reused only when there is neither an encoded session nor an
            // authorization code, and the client session id and key, the provider and the user id
            // are all present. If any of these is missing, the request is handled as a fresh
            // request.
            bool isReusedSession = string.IsNullOrEmpty(encodedSession) && string.IsNullOrEmpty(code) &&
                !string.IsNullOrEmpty(clientSessionId) && !string.IsNullOrEmpty(clientSessionKey) && provider != null && userId.HasValue;

            CloudSignatureSessionData savedSession = null;
            if (isReusedSession)
            {
                var reuse = await cloudSignatureSessionService.TryReuseSessionAsync(userId.Value, provider, clientSessionId,
                    decodeClientSessionKey(clientSessionKey), durationMinutes);
                if (!reuse.Succeeded)
                {
                    logger.LogInformation("Saved cloud signature session {SessionId} for provider {Provider} could not be reused: {Outcome}", clientSessionId, provider, reuse.Outcome);
                    // Only the Expired outcome maps to CloudSignatureSessionExpired. Every other
                    // failed outcome is reported as another session already being open.
                    throw exception.Api(reuse.Outcome == CloudSignatureSessionReuseOutcomes.Expired
                        ? ErrorCodes.CloudSignatureSessionExpired
                        : ErrorCodes.AnotherCloudSignatureSessionAlreadyOpen);
                }

                savedSession = reuse.Data;
                if (savedSession.ViaCloudhub)
                {
                    requireCloudhubEnabled();
                    // RestUnreachableException is left uncaught so that network failures surface
                    // as they are, rather than being read as a rejected saved session.
                    try
                    {
                        var reusedCertWithKey = await getCloudhubCertificateWithKeyAsync(savedSession.AccessToken);
                        // A reused Cloudhub session returns here with sessionOpened false and no
                        // handle. Only the original opening time is passed back.
                        return (reusedCertWithKey, false, savedSession.OpenedAtUtc, null);
                    }
                    catch (Melsano.RestClient.RestException ex) when (ex is not Melsano.RestClient.RestUnreachableException)
                    {
                        logger.LogWarning(ex, "Reused Cloudhub session was rejected for provider {Provider} (saved session {SessionId})", provider, clientSessionId);
                        throw exception.Api(ErrorCodes.AnotherCloudSignatureSessionAlreadyOpen);
                    }
                }
            }

            if (viaCloudhub)
            {
                requireCloudhubEnabled();
                PKCertificateWithKey certWithKey;
                try
                {
                    certWithKey = await getCloudhubCertificateWithKeyAsync(encodedSession);
                }
                catch (Melsano.RestClient.RestException ex) when (ex is not Melsano.RestClient.RestUnreachableException)
                {
                    logger.LogWarning(ex, "Cloudhub rejected the freshly authenticated session for provider {Provider}", provider);
                    throw exception.Api(ex, ErrorCodes.CloudClientError, new { cloudClientMessage = ex.Message });
                }
                CloudSignatureSessionHandle openedHandle = null;
                // subscriptionId and userId must both have values whenever a session is kept
                // active for a provider, because .Value throws on null.
                if (sessionEnabled && keepSessionActive && provider != null)
                {
                    openedHandle = await cloudSignatureSessionService.OpenSessionAsync(subscriptionId.Value, userId.Value, provider, encodedSession, durationMinutes, viaCloudhub: true);
                }

                return (certWithKey, openedHandle != null, null, openedHandle);
            }

            // The direct path needs trust services even when Cloudhub being enabled let the
            // request past the first check.
            if (!trustServicesConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.InvalidSettings);
            }

            // A request with no saved session, no encoded session and no code is reported as an
            // expired session, not as bad input.
            if (!isReusedSession && string.IsNullOrEmpty(encodedSession) && string.IsNullOrEmpty(code))
            {
                logger.LogInformation(
                    "Cloud signature requested for provider {Provider} with no session handle, session or authorization code",
                    provider);
                throw exception.Api(ErrorCodes.CloudSignatureSessionExpired);
            }

            // Catch order matters. A BILLING_LOCK error is reported as such even for a reused
            // session. Any other trust service HTTP error on a reused session becomes "another
            // session already open", while on a fresh session it propagates unchanged.
            try
            {
                var sessionOpened = false;
                DateTime? reusedSessionOpenedAtUtc = null;
                CloudSignatureSessionHandle openedHandle = null;
                TrustServiceSession session;
                // Precedence is an explicit encoded session, then a saved session, then completing
                // authorization with the code. Only the last path can open a new saved session.
                if (!string.IsNullOrEmpty(encodedSession))
                {
                    session = trustServicesManager.LoadSession(encodedSession);
                }
                else if (isReusedSession)
                {
                    session = trustServicesManager.LoadSession(savedSession.AccessToken);
                    reusedSessionOpenedAtUtc = savedSession.OpenedAtUtc;
                }
                else
                {
                    session = await trustServicesManager.CompleteAuthAsync(code, state);
                    if (sessionEnabled && keepSessionActive && provider != null)
                    {
                        // The trust service session is serialized with SaveSession before it is
                        // stored, and the opened handle is returned so the caller can track it.
                        var s = trustServicesManager.SaveSession(session);
                        openedHandle = await cloudSignatureSessionService.OpenSessionAsync(subscriptionId.Value, userId.Value, provider, s, durationMinutes, viaCloudhub: false);
                        sessionOpened = true;
                    }
                }

                // First() below throws InvalidOperationException when the provider returns no
                // certificates. None of the catch clauses maps that exception.
                var serviceCertificates = await session.GetCertificatesWithKeyAsync();

                // If there's no valid certificate, it catches the first one
                var certificate = serviceCertificates.FirstOrDefault(c => DateTimeOffset.Now >= c.Certificate.ValidityStart && DateTimeOffset.Now <= c.Certificate.ValidityEnd)
                   ?? serviceCertificates.First();

                return (certificate, sessionOpened, reusedSessionOpenedAtUtc, openedHandle);
            }
            catch (TrustServiceHttpErrorException ex) when (ex.Message.Contains("BILLING_LOCK"))
            {
                throw exception.Api(ErrorCodes.SignServiceBillingLocked);
            }
            catch (TrustServiceHttpErrorException) when (isReusedSession)
            {
                throw exception.Api(ErrorCodes.AnotherCloudSignatureSessionAlreadyOpen);
            }
            catch (TrustServiceSignatureForbiddenException ex)
            {
                throw exception.Api(ErrorCodes.CloudClientError, new { cloudClientMessage = ex.Reason });
            }
        }

        private void requireCloudhubEnabled()
        {
            if (!cloudhubConfig.Value.IsCloudhubEnabled())
            {
                throw exception.Api(ErrorCodes.InvalidSettings);
            }
        }

        private async Task<PKCertificateWithKey> getCloudhubCertificateWithKeyAsync(string session)
        {
            var cloudhubCert = await cloudhubService.GetCertificateModelAsync(session);
            var certificate = PKCertificate.Decode(cloudhubCert.Content);
            var cloudHubPrivateKey = new CloudhubPrivateKey(cloudhubService, exception, cloudhubPrivateKeyLogger, session, cloudhubCert.Alias, certificate.SubjectPublicKey);
            return new PKCertificateWithKey(certificate, cloudHubPrivateKey);
        }

        /// <summary>
        /// An empty or malformed base64 key yields null instead of throwing, and the null is handed
        /// on to the reuse attempt.
        /// </summary>
        private static byte[] decodeClientSessionKey(string base64Key)
        {
            if (string.IsNullOrEmpty(base64Key))
            {
                return null;
            }
            try
            {
                return Convert.FromBase64String(base64Key);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static List<ValidationItemTypes> electronicSignatureIgnoredValidationTypes = new List<ValidationItemTypes>()
        {
            ValidationItemTypes.CertificateNotYetValid,
            ValidationItemTypes.RubricVerified,
            ValidationItemTypes.PkiItiCertificateVerified,
            ValidationItemTypes.SignaturePolicyMismatch,
            ValidationItemTypes.TimestampPoliceVerification
        };

        /// <summary>
        /// When signature types are disabled, only advanced signatures are allowed. The simple flag
        /// and the trust arbitrator keep their defaults.
        /// </summary>
        private async Task<SignatureTypeValidationContext> getSignatureTypeValidationContextAsync(SignatureTypes signatureType, Guid? securityContextId)
        {
            var validationContext = new SignatureTypeValidationContext()
            {
                AllowAdvancedElectronicSignature = true
            };

            if (!signatureTypesConfig.Enabled)
            {
                return validationContext;
            }

            ITrustArbitrator trustArbitrator = null;
            Entities.SecurityContext securityContext = null;
            switch (signatureType)
            {
                // Simple Electronic Signature
                case SignatureTypes.Simple:
                    validationContext.AllowSimpleElectronicSignature = true;
                    validationContext.AllowAdvancedElectronicSignature = signatureTypesConfig.Simple.AllowAdvancedElectronicSignatures;
                    // If no trust arbitrator is configured for simple signatures, PkiBrazil is
                    // used. Otherwise the arbitrator is loaded through the named service.
                    trustArbitrator =
                        signatureTypesConfig.Simple.TrustArbitrator == null ? TrustArbitrators.PkiBrazil :
                            (await trustArbitratorServiceFactory.GetTrustArbitratorService("SimpleTrustArbitrator").GetTrustArbitratorAsync());
                    break;

                // Advanced Electronic Signature (AES)
                case SignatureTypes.Advanced:
                    securityContext = await securityContextRepository.SelectByIdAsync(securityContextId ?? Guid.Empty, true);
                    validationContext.AllowSimpleElectronicSignature = signatureTypesConfig.Advanced.AllowSimpleElectronicSignatures;
                    // An advanced signature is allowed only if the security context has at least
                    // one authentication type.
                    validationContext.AllowAdvancedElectronicSignature = securityContext.AuthenticationTypes.Any();
                    // For advanced signatures the trust arbitrator is read from the blob stored
                    // for the security context, not from configuration.
                    var trustArbitratorReadBytes = TrustArbitratorFactory.Create(await blobStorage.GetAsync(BlobStorageFolders.TrustArbitrators, securityContext.TrustArbitratorStorageId.ToString()));
                    trustArbitrator = trustArbitratorReadBytes;
                    break;

                // Qualified Electronic Signature (ICP-Brasil)
                case SignatureTypes.Qualified:
                    validationContext.AllowSimpleElectronicSignature = false;
                    validationContext.AllowAdvancedElectronicSignature = false;
                    // The null-conditional means a missing Qualified section also falls back to
                    // PkiBrazil.
                    trustArbitrator =
                        signatureTypesConfig.Qualified?.TrustArbitrator == null ? TrustArbitrators.PkiBrazil :
                            (await trustArbitratorServiceFactory.GetTrustArbitratorService("QualifiedTrustArbitrator").GetTrustArbitratorAsync());
                    break;
            }

            // Signature types with no case in the switch leave the trust arbitrator null.
            validationContext.TrustArbitrator = trustArbitrator;

            return validationContext;
        }

        private async Task<ITrustArbitrator> getTrustArbitratorAsync(SignatureTypes signatureType, Guid? securityContextId)
        {
            var signatureTypeValidationContext = await getSignatureTypeValidationContextAsync(signatureType, securityContextId);

            return signatureTypeValidationContext.TrustArbitrator;
        }

        #region flowaction notification methods

#if PADES_STAMP_MODEL // another version's stamp model: VisualRepresentationSettings.GetPadesStampConfig/AddExpressionValue/GenerateVisualRepresentationStampOnOptions, GetVisualRepresentationAsync, PadesStampTypes, IdentifierHelper... written nowhere; called by nothing
        /// <summary>
        /// Gets the pades visual representation
        /// </summary>
        public async Task<PadesVisualRepresentation2> BuildDefaultPadesVisualRepresentationForUserAsync(Guid? subscriptionId,
            bool isAuthentication, 
        AuthenticationProfile authProfile,
        string documentKey, string name, IdentifierDto identifier, SignatureImage signatureImage, SignatureImageUploadModel signatureImageUpload,
        User user, DocumentMarkDto signatureMark , int? footnotePage, int? numberOfExtraPagesToNotarize, MemoryStream file, 
        IReadOnlyCollection<ReservedMarkArea> reservedMarks,  bool isElectronic, 
        string companyName, string companyIdentifier, string issuerName, string title, int? userTimeZoneOffset)
        {
            VisualRepresentationSettings visualRepresentationSettings = await GetVisualRepresentationAsync(subscriptionId, 
            isAuthentication,authProfile,user, documentKey, file, signatureMark, footnotePage, 
            numberOfExtraPagesToNotarize , signatureImage, signatureImageUpload);

            // With a signature image, both the authenticate stamp (image config true) and the
            // signature stamp (image config false) get the image. The authenticate description is
            // the name and the identifier on separate lines.
            if (signatureImage is not null)
            {
                var authenticateImageConfig = signatureImage.GetImageConfig(true);
                var authenticateDescription = user.CompanyOrPersonName + "\n" + IdentifierHelper.Represent(identifier.Value);
                visualRepresentationSettings.AuthenticateAuthProfileSettings = new()
                {
                    Name = user.CompanyOrPersonName,
                    Identifier = IdentifierHelper.Represent(identifier.Value),
                    ImageUrl = user.PhotoUrl,
                    CrownStampUrl = user.StampUrl,
                    ImageStorageId = user.PhotoStorageId?.ToString(),
                    CrownStampStorageId = user.StampStorageId?.ToString()
                };

                var padesAuthenticateStamp = visualRepresentationSettings.GetPadesStampConfig(PadesStampTypes.Authenticate);
                padesAuthenticateStamp.ImageConfig = authenticateImageConfig;
                padesAuthenticateStamp.Description = authenticateDescription;

                var signatureImageConfig = signatureImage.GetImageConfig(false);
                var padesSignatureStamp = visualRepresentationSettings.GetPadesStampConfig(PadesStampTypes.Signature);
                padesSignatureStamp.ImageConfig = signatureImageConfig;
                padesSignatureStamp.Description = signatureImage.Name;
            }

            visualRepresentationSettings.ReservedMarks = reservedMarks;

            var elementToSetSignatureTitleDefined = visualRepresentationSettings.ElementToSetSignatureTitle is not null;

            // A default mark is built from the configured title element only when the caller
            // supplied none. For electronic signatures the name and identifier placeholders
            // appended here are filled in by the expression values set below.
            if (signatureMark is null && elementToSetSignatureTitleDefined)
            {
                signatureMark = new DocumentMarkDto()
                {
                    Value = visualRepresentationSettings.ElementToSetSignatureTitle,
                };

                if (isElectronic)
                {
                    signatureMark.Value += "\n${signatoryName}\n${signatoryIdentifier}";
                }
            }

            if (signatureMark is not null)
            {
                // Missing values render as literal placeholder text such as "<companyName>"
                // instead of disappearing from the stamp.
                visualRepresentationSettings.AddExpressionValue("companyName", companyName ?? "<" + "companyName" + ">");

                visualRepresentationSettings.AddExpressionValue("companyIdentifier", companyIdentifier != null ?
                IdentifierHelper.Represent(companyIdentifier) : "<" + "companyIdentifier" + ">");

                visualRepresentationSettings.AddExpressionValue("issuerName", issuerName ?? "<" + "issuerName" + ">");


                visualRepresentationSettings.AddExpressionValue("signatoryName", user.CompanyOrPersonName);
                visualRepresentationSettings.AddExpressionValue("signatoryIdentifier", IdentifierHelper.Represent(identifier.Value));
                if (title != null)
                {
                    visualRepresentationSettings.AddExpressionValue("title", title);
                }
                // These expressions are set to empty strings so that their placeholders render as
                // nothing.
                visualRepresentationSettings.AddExpressionValue("externalIdentitySign", "");
                visualRepresentationSettings.AddExpressionValue("externalIdentityProof", "");
                visualRepresentationSettings.AddExpressionValue("actionType", "");
                // One instant is captured so that every UTC and local value on the stamp shows the
                // same moment. For example, 12:00:00 UTC with a -03:00 offset renders localTime as
                // 09:00:00.
                var utcTimeMoment = DateTimeOffset.UtcNow;
                var momentLabel = visualRepresentationSettings.GetMomentLabel();
                var momentReference = visualRepresentationSettings.GetMomentReference();
                var localTimeOffset = user.LocalTime(userTimeZoneOffset, title).Offset;
                // The "Horário local" suffix is added to the caption only when the user has a
                // timezone.
                if (user.Timezone is null)
                {
                    visualRepresentationSettings.AddExpressionValue("localTimeCaption", momentLabel);
                }
                else
                {
                    visualRepresentationSettings.AddExpressionValue("localTimeCaption", momentLabel + ", " + "Horário local");
                }
                visualRepresentationSettings.AddExpressionValue("localTimeOffset", IdentifierHelper.RepresentOffset(localTimeOffset));
                visualRepresentationSettings.AddExpressionValue("utcTime", utcTimeMoment.ToString("yyyy-MM-dd HH:mm:ss"));
                visualRepresentationSettings.AddExpressionValue("localTime", utcTimeMoment.ToOffset(localTimeOffset).ToString("yyyy-MM-dd HH:mm:ss"));
                if (isElectronic)
                {
                    visualRepresentationSettings.AddExpressionValue("utcTimeWithTimezone", utcTimeMoment.ToString("yyyy-MM-dd HH:mm:ss \"Tempo Universal Coordenado\""));
                    // Authentication stamps compute local time without the title, while signatures
                    // pass the title.
                    var localTime = isAuthentication ? user.LocalTime(utcTimeMoment) : user.LocalTime(utcTimeMoment, title);
                    // This renders the local time followed by a quoted zone, for example 09:00:00
                    // "GMT-03:00, <zone name>".
                    visualRepresentationSettings.AddExpressionValue("localTimeWithTimezone",
                        localTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + '"' +
                        localTime.ToString("'GMT'zzz") + ", " + IdentifierHelper.GetTimezone(localTime.Offset) + '"');
                }


                // The footnote mark takes its text from FootnoteMark but shares Default and Image
                // with the main mark. It is added before the main mark, which is added with the
                // extra flag set.
                var signatureMarkFootnoteMark = new DocumentMarkDto();
                signatureMarkFootnoteMark.Value = signatureMark.FootnoteMark;
                signatureMarkFootnoteMark.Default = signatureMark.Default;
                signatureMarkFootnoteMark.Image = signatureMark.Image;
                VisualRepresentationSettings.AddTextStampFromDocumentMark(signatureMarkFootnoteMark, visualRepresentationSettings);
                VisualRepresentationSettings.AddTextStampFromDocumentMark(signatureMark, visualRepresentationSettings, true);
                // Authenticate-stamp expressions are removed only after both text stamps have been
                // added.
                VisualRepresentationSettings.RemoveAuthenticateStampsExpressions(visualRepresentationSettings);                

            }


            // Action-stamp expressions are removed whenever a title element is configured, even if
            // the caller supplied its own mark.
            if(elementToSetSignatureTitleDefined)
            {
               VisualRepresentationSettings.RemoveAuthenticateActionStampsExpressions(visualRepresentationSettings);             
            }

            return visualRepresentationSettings.GenerateVisualRepresentationStampOnOptions();
        }
#endif



        #endregion
    }
}
