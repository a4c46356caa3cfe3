/*
 * Builds the evidences for a whole electronic signature batch from one request. The selfie's type
 * is checked first, then geolocation policy and clickwrap consent are applied. Each authentication
 * the batch requires is then verified and recorded on a single SignatureEvidencesModel. The method
 * is asynchronous throughout and returns the model for the caller to sign each document with. Its
 * only shared state is the list of used codes, which is cleared from the repository as the last
 * step.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// The signer's authentication for a whole electronic signature batch (its start), the batch's counterpart of
    /// a single signature's checks (DocumentService.CertificateSignature): the codes, one-time password, liveness, selfie, ID scan,
    /// Datavalid and Pix the batch requires are checked once, against the batch, and become the evidences every
    /// document of the batch is signed with; used codes are deleted only once every check passed.
    /// </summary>
    public async Task<SignatureEvidencesModel> ValidateElectronicSignatureBatchAndGenerateEvidencesAsync(ElectronicSignatureBatch batch, User user,
        Document doc, FlowAction flowAction, BaseElectronicSignatureRequest request, string ipAddress, bool isPublic)
    {
        // The MIME type is checked only when a selfie with a MIME type was sent; a request without
        // one skips the check here.
        if (!string.IsNullOrEmpty(request.Evidences?.SelfieImage?.MimeType))
        {
            fileValidatorService.EnsureValidImage($"{nameof(request.Evidences)}.{nameof(request.Evidences.SelfieImage)}.{nameof(request.Evidences.SelfieImage.MimeType)}", request.Evidences.SelfieImage.MimeType);
        }
        // The geolocation policy runs on the request's evidences before they are copied into the
        // model on the next line, so the model reflects the policy's result.
        business.ApplyElectronicSignatureGeolocationPolicy(request.Evidences);
        var evidences = await GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, null, user, flowAction);
        evidences.Consent = await clickwrapConsentService.ResolveAndValidateAsync(doc, user, isPublic, ClickwrapSigningPath.Electronic, request.Consent);

        // Codes are gathered here instead of deleted as they pass. If any later check throws, the
        // deletion at the end never runs and the codes stay stored.
        var codesToDelete = new List<ElectronicSignatureAuthenticationCode>();
        if (batch.RequireSms)
        {
            var smsCode = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, batch, request.SmsCode, RecipientType.Sms);
            evidences.AuthenticationTypes.Add(AuthenticationTypes.SmsCode);
            evidences.AuthenticatedPhoneNumber = smsCode.PhoneNumber;
            codesToDelete.Add(smsCode);
        }
        if (batch.RequireWhatsapp)
        {
            var whatsappCode = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, batch, request.WhatsappCode, RecipientType.Whatsapp);
            evidences.AuthenticationTypes.Add(AuthenticationTypes.WhatsappCode);
            // When both SMS and WhatsApp are required, the WhatsApp code's phone number overwrites
            // the SMS one, so the evidences keep only the last phone number checked.
            evidences.AuthenticatedPhoneNumber = whatsappCode.PhoneNumber;
            codesToDelete.Add(whatsappCode);
        }
        if (batch.RequireAuthenticatorApp)
        {
            await authenticatorService.ValidateAuthenticatorCodeAsync(request.OtpCode, user.AuthenticatorSecret);
            evidences.AuthenticationTypes.Add(AuthenticationTypes.OneTimePassword);
        }

        // The selfie starts as the uploaded image. When liveness is required, it is replaced by
        // the image the liveness check returns, and that image feeds the Selfie and Datavalid
        // steps below.
        var selfieImage = request.Evidences?.SelfieImage;
        if (batch.RequireLiveness)
        {
            selfieImage = await electronicSignatureAuthenticationService.ValidateLivenessAuthenticationAsync(request, evidences, doc, user, null, batch);
        }
        if (batch.RequireSelfie)
        {
            evidences.AuthenticationTypes.Add(AuthenticationTypes.Selfie);
            evidences.AuthenticatedSelfie = await selfieImageService.CreateAsync(selfieImage);
        }
        if (batch.RequireIdScan)
        {
            // The ID scan check is told whether a selfie is also required, so it can match the
            // scan against it.
            await electronicSignatureAuthenticationService.ValidadeIdScanAuthenticationAsync(request, evidences, doc, user, null, batch, batch.RequireSelfie);
        }
        if (batch.RequireDatavalid)
        {
            evidences.AuthenticationTypes.Add(AuthenticationTypes.Datavalid);
            // Datavalid creates its own selfie model from the same image and replaces any
            // AuthenticatedSelfie set by the Selfie step, so with both required the stored selfie
            // carries the validation response.
            var (selfieModel, selfieContent) = await selfieImageService.CreateAndGetContentAsync(selfieImage);
            selfieModel.ValidationResponse = await datavalidValidationService.ValidateSelfieAsync(selfieContent, user, doc, flowAction.Id);
            evidences.AuthenticatedSelfie = selfieModel;
            evidences.AuthenticatedCpf = user.Identifier;
        }
        if (batch.RequirePix)
        {
            evidences.AuthenticationTypes.Add(AuthenticationTypes.Pix);
            var (pixAuthentication, evidencePix) = await electronicSignatureAuthenticationService.ValidatePixAuthenticationAsync(batch, user);
            evidences.AuthenticatedPix = evidencePix;
            evidences.AuthenticatedCpf = user.Identifier;
            // Pix is the last check, so its one-time authentication is removed at once; nothing
            // after it can fail before the codes are deleted.
            electronicSignatureAuthenticationRepository.DeletePixAuthentication(pixAuthentication);
        }

        codesToDelete.ForEach(c => electronicSignatureAuthenticationRepository.DeleteCode(c));
        return evidences;
    }
}
