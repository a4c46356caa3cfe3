/*
 * Exposes the CAdES (CMS) signature HTTP endpoints in three API versions, all backed by the same
 * services. The start endpoints turn each version's request shape into optional file references
 * and pass them to the compatibility service, replying 201 with a Location built from the site URI
 * and the operation token. Completion resolves the token to a stored signature state, checks the
 * caller's permission on it, and then writes the finished CMS into a stream. The v1 routes collect
 * that stream in memory and return raw bytes, while v2 writes to a temporary file and returns it
 * through the file returner. Two further endpoints list the digest algorithms an existing CMS
 * needs and inspect an existing signature.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.Annotations;
using RemoteSignature = Melsano.TelreTo.Site.Services.RemoteSignature;

namespace Site.Controllers;

[DocumentedApi]
[ApiController, Route("Api/CadesSignatures")]
public class CadesSignatureController(
    SignatureCompatibilityService signatureCompatibilityService,
    IOptions<GeneralConfig> generalConfig,
    FileResolver fileResolver,
    EntitiesRepository entitiesRepository,
    IAuthorizationService authorizationService,
    RemoteTokenProvider remoteTokenProvider,
    ModelConverter mc,
    FileReturner fileReturner,
    TempFileProvider tempFileProvider,
    RemoteSignature.CadesSignatureService cadesSignatureService) : ControllerBase {

    /// <summary>
    /// Each field is assigned from the matching primary-constructor parameter, so the methods below
    /// use these captured services.
    /// </summary>
    private readonly SignatureCompatibilityService signatureCompatibilityService = signatureCompatibilityService;
    private readonly IOptions<GeneralConfig> generalConfig = generalConfig;
    private readonly FileResolver fileResolver = fileResolver;
    private readonly EntitiesRepository entitiesRepository = entitiesRepository;
    private readonly IAuthorizationService authorizationService = authorizationService;
    private readonly RemoteTokenProvider remoteTokenProvider = remoteTokenProvider;
    private readonly ModelConverter mc = mc;
    private readonly FileReturner fileReturner = fileReturner;
    private readonly TempFileProvider tempFileProvider = tempFileProvider;
    private readonly RemoteSignature.CadesSignatureService cadesSignatureService = cadesSignatureService;

    /// <summary>
    /// Version 1 sends content as raw byte arrays, which are wrapped into file references; no data
    /// hashes are passed, so dataHashes stays null.
    /// </summary>
    [HttpPost]
    [SwaggerResponse(201, Type = typeof(CadesSignaturePostResponse))]
    public async Task<IActionResult> StartV1(CadesSignaturePostRequestV1 request) =>
        await startSignatureAsync(
            fileToSign: getFileReferenceFromContentIfAny(request.ContentToSign),
            cmsToCoSign: getFileReferenceFromContentIfAny(request.CmsToCoSign),
            request);

    /// <summary>
    /// The leading slash makes this route absolute, ignoring the controller's route prefix; unlike
    /// version 1, it also forwards the request's DataHashes.
    /// </summary>
    [HttpPost("/Api/v2/CadesSignatures")]
    [SwaggerResponse(201, Type = typeof(CadesSignaturePostResponse))]
    public async Task<IActionResult> StartV2(CadesSignaturePostRequestV2 request) =>
        await startSignatureAsync(
            fileToSign: getFileReferenceFromContentIfAny(request.ContentToSign),
            cmsToCoSign: getFileReferenceFromContentIfAny(request.CmsToCoSign),
            request,
            request.DataHashes);

    /// <summary>
    /// A missing array becomes a null reference, so the service can tell "not given" apart from
    /// "given"; an empty but non-null array still yields a reference with zero-length content.
    /// </summary>
    private static FileReferenceModel? getFileReferenceFromContentIfAny(byte[]? content) {
        if (content == null) {
            return null;
        }
        return new FileReferenceModel { Content = content };
    }

    /// <summary>
    /// Version 3 carries file models rather than bytes; the null-conditional call keeps an absent
    /// file as null instead of converting it.
    /// </summary>
    [HttpPost("/Api/v3/CadesSignatures")]
    [SwaggerResponse(201, Type = typeof(CadesSignaturePostResponse))]
    public async Task<IActionResult> StartV3(CadesSignaturePostRequestV3 request) =>
        await startSignatureAsync(
            fileToSign: request.FileToSign?.ToFileReferenceModel(),
            cmsToCoSign: request.CmsToCoSign?.ToFileReferenceModel(),
            request,
            request.DataHashes);

    /// <summary>
    /// All three start versions converge here; the Location is always built on the version-1 path,
    /// so a token "abc" gives a URI ending in /Api/CadesSignatures/abc whatever version was called.
    /// </summary>
    private async Task<IActionResult> startSignatureAsync(FileReferenceModel? fileToSign, FileReferenceModel? cmsToCoSign, CadesSignaturePostRequestBase request, List<DigestAlgorithmAndValueModel>? dataHashes = null) {
        var operationResult = await signatureCompatibilityService.StartCmsSignatureAsync(fileToSign, cmsToCoSign, request, dataHashes);
        var uri = new Uri(generalConfig.Value.GetSiteUri(), "/Api/CadesSignatures/" + operationResult.Token);
        return Created(uri, operationResult);
    }

    /// <summary>
    /// The client supplies the signature value computed on its side, and it is handed to the shared
    /// completion path.
    /// </summary>
    [HttpPost("{token}/SignedBytes")]
    public async Task<CadesSignaturePostSignedBytesResponse> PostSignedBytes(string token, CadesSignaturePostSignedBytesRequest request) => await completeSignatureV1Async(token, request.Signature);

    /// <summary>
    /// Completes with no signature value, so completeSignatureAsync receives null.
    /// </summary>
    [HttpPost("{token}/Finalize")]
    public async Task<CadesSignaturePostSignedBytesResponse> Finalize(string token) => await completeSignatureV1Async(token);

    private async Task<CadesSignaturePostSignedBytesResponse> completeSignatureV1Async(string token, byte[]? signature = null) {
        // The legacy api returns a content instead of a file reference
        // So we first have to complete the signature to a memory stream
        using var buffer = new MemoryStream();
        // The buffer has to hold the whole CMS before ToArray copies it out; it is disposed only
        // once the method has built the response.
        var completeResult = await completeSignatureAsync(token, signature, buffer);
        return new CadesSignaturePostSignedBytesResponse {
            Cms = buffer.ToArray(),
            CallbackArgument = completeResult.callbackArgument,
            Certificate = mc.ToModel(completeResult.certificate),
        };
    }

    [HttpPost("/Api/v2/CadesSignatures/{token}/SignedBytes")]
    public async Task<SignatureResultModel> CompleteV2(string token, CompleteSignatureRequest request) {
        // The temporary file is disposed when the method ends, after the returned blob has been
        // produced from it.
        using var tempFile = tempFileProvider.Create();
        var result = await completeSignatureAsync(token, request.Signature, tempFile.Stream);
        // Writing leaves the position at the end of the stream; without rewinding, the returner
        // would read from the end.
        tempFile.Rewind();
        var blob = await fileReturner.GetLegacyFileAsync(tempFile.Stream, "application/pkcs7-signature", request.ForceBlobResult);
        return new SignatureResultModel {
            Certificate = mc.ToModel(result.certificate),
            CallbackArgument = result.callbackArgument,
            SignatureFile = blob
        };
    }

    /// <summary>
    /// Both completion routes share this path. The token is mapped to a stored state id, and the
    /// permission check runs before completion, so nothing is written to outStream until it has
    /// returned.
    /// </summary>
    private async Task<(PKCertificate certificate, string? callbackArgument)> completeSignatureAsync(string token, byte[]? signature, Stream outStream) {
        var documentSignature = await entitiesRepository.GetRequiredDocumentSignatureStateAsync(remoteTokenProvider.GetRemoteSignatureStateId(token));
        await authorizationService.RequirePermissionAsync(User, documentSignature, Permissions.SignatureComplete);

        return await signatureCompatibilityService.CompleteSignatureAsync(documentSignature, signature, outStream);
    }

    [HttpPost("RequiredHashes")]
    public async Task<List<DigestAlgorithms>> QueryDigestAlgorithms(FileModel request) {
        // When the request gives no MIME type or an empty one, the file is treated as a PKCS#7
        // signature.
        var fileRef = request.ToFileReferenceModel(m => {
            m.MimeType = !string.IsNullOrEmpty(request.MimeType) ? request.MimeType : "application/pkcs7-signature";
        });

        // The stream is disposed after the algorithms are read, and each algorithm is converted to
        // its API model.
        using var stream = await fileResolver.OpenReadAsync(fileRef);
        var algs = cadesSignatureService.GetDigestAlgorithms(stream);
        return algs.ConvertAll(a => mc.ToModel(a));
    }

    [HttpPost("Open")]
    public async Task<CadesSignatureModel> OpenSignature(OpenCadesSignatureRequestModel request) {
        // The same PKCS#7 MIME type is passed to the inspection service, and encapsulated content
        // is extracted only when the request asks for it.
        var response = await signatureCompatibilityService.OpenSignatureAsync(request, "application/pkcs7-signature", request.ExtractEncapsulatedContent);
        // Only the NeedDataHash failure is handled; it becomes an API error naming the digest
        // algorithm that is missing. Any other failure value falls through to building the model.
        switch (response.Failure) {
            case Melsano.TelreTo.Api.SignatureInspection.InspectSignatureFailures.NeedDataHash:
                throw new ApiException(ErrorCodesV2.CadesSignatureMissingDataHash, $"A {response.MissingDataHash} digest of the signed data is needed but was not given");
        }
        // Each signer is converted to the legacy CAdES model, and encapsulated content is
        // converted only when the response contains it.
        return new CadesSignatureModel {
            Signers = response.Signers.ConvertAll(sm => mc.ToLegacyCades(sm)),
            EncapsulatedContent = response.EncapsulatedContent != null
                    ? mc.ToLegacy(response.EncapsulatedContent)
                    : null,
            HasEncapsulatedContent = response.HasEncapsulatedContent!.Value,
            EncapsulatedContentType = response.EncapsulatedContentType!.Value,
        };
    }
}
