/*
 * Starts, completes and opens PAdES signatures. Both start routes reduce their PDF to a
 * FileReferenceModel and go through one helper, which asks the compatibility service to start the
 * signature and answers 201 with a Location built from the token. The three completion routes
 * share a helper that turns the token into a stored signature state, checks the caller's
 * permission on it, and lets the service write the signed PDF into a stream chosen by the route.
 * That stream is either an in-memory buffer returned as bytes or a temporary file passed to the
 * file returner. Opening maps each signer to the legacy PAdES model.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using Swashbuckle.AspNetCore.Annotations;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller for PAdES signatures
/// </summary>
[ApiController]
[DocumentedApi]
public class PadesSignatureController : BusinessController
{
    private readonly SignatureCompatibilityService signatureCompatibilityService;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ModelConverter mc;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly RemoteTokenProvider remoteTokenProvider;
    private readonly IAuthorizationService authorizationService;
    private readonly FileReturner fileReturner;
    private readonly TempFileProvider tempFileProvider;

    /// <summary>
    /// Create a controller instance
    /// </summary>
    public PadesSignatureController(
        BusinessService businessService,
        SignatureCompatibilityService signatureCompatibilityService,
        EntitiesRepository entitiesRepository,
        ModelConverter mc,
        IOptions<GeneralConfig> generalConfig,
        RemoteTokenProvider remoteTokenProvider,
        IAuthorizationService authorizationService,
        FileReturner fileReturner,
        TempFileProvider tempFileProvider)
        : base(businessService)
    {
        this.signatureCompatibilityService = signatureCompatibilityService;
        this.entitiesRepository = entitiesRepository;
        this.mc = mc;
        this.generalConfig = generalConfig;
        this.remoteTokenProvider = remoteTokenProvider;
        this.authorizationService = authorizationService;
        this.fileReturner = fileReturner;
        this.tempFileProvider = tempFileProvider;
    }

    /// <summary>
    /// Initiate a PAdES signature operation
    /// </summary>
    [HttpPost("Api/PadesSignatures")]
    [SwaggerResponse(201, Type = typeof(PadesSignaturePostResponse))]
    [RequirePermission(Api.Permissions.PadesSignatures_Start, crossAccount: false)]
    public async Task<IActionResult> Start(PadesSignaturePostRequestV1 request)
    {
        // Version 1 carries the PDF as raw content, so it is wrapped in a new file reference.
        return await startSignatureAsync(
            new FileReferenceModel { Content = request.PdfToSign },
            request
        );
    }

    /// <summary>
    /// Initiate a PAdES signature operation
    /// </summary>
    [HttpPost("Api/v2/PadesSignatures")]
    [SwaggerResponse(201, Type = typeof(PadesSignaturePostResponse))]
    [RequirePermission(Api.Permissions.PadesSignatures_Start, crossAccount: false)]
    public async Task<IActionResult> Start(PadesSignaturePostRequestV2 request)
    {
        // Version 2 already holds a file reference; when it is absent, the helper receives null.
        return await startSignatureAsync(
                request.PdfToSign?.ToFileReferenceModel(),
                request);
    }

    private async Task<IActionResult> startSignatureAsync(
        FileReferenceModel? file,
        PadesSignaturePostRequestBase request)
    {
        var response = await signatureCompatibilityService.StartPdfSignatureAsync(file, request);

        // The Location always uses the version 1 path, whichever route started the signature. With
        // a site URI whose path is /sign/ and token abc, the result path is
        // /sign/Api/PadesSignatures/abc; without the trailing slash, the Uri constructor drops the
        // last segment of the site path.
        var locationUri = new Uri(generalConfig.Value.GetSiteUri(), $"Api/PadesSignatures/{response.Token}");

        return Created(locationUri, response);
    }

    /// <summary>
    /// Complete a passing signature operation using a signed file
    /// </summary>
    [HttpPost("Api/PadesSignatures/{token}/SignedBytes")]
    public async Task<PadesSignaturePostSignedBytesResponse> CompletePassingSignature(
        string token,
        PadesSignaturePostSignedBytesRequest request
        )
    {
        // The signed PDF is held entirely in memory and copied out by ToArray for the response.
        using var buffer = new MemoryStream();
        var (cert, callbackArgument) = await completeSignatureAsync(token, request.Signature, buffer);
        return new PadesSignaturePostSignedBytesResponse
        {
            Certificate = mc.ToModel(cert),
            CallbackArgument = callbackArgument,
            SignedPdf = buffer.ToArray(),
        };
    }

    /// <summary>
    /// Complete a signature operation using an external TelreTo Client
    /// </summary>
    [HttpPost("Api/PadesSignatures/{token}/Finalize")]
    public async Task<PadesSignaturePostSignedBytesResponse> Complete(string token)
    {
        using var buffer = new MemoryStream();
        // A null signature means no signed bytes come from the caller; completion is left to the
        // service with only the stored state.
        var (cert, callbackArgument) = await completeSignatureAsync(token, null, buffer);
        return new PadesSignaturePostSignedBytesResponse
        {
            Certificate = mc.ToModel(cert),
            CallbackArgument = callbackArgument,
            SignedPdf = buffer.ToArray(),
        };
    }

    /// <summary>
    /// Complete a passing signature operation using a signed file
    /// </summary>
    [HttpPost("Api/v2/PadesSignatures/{token}/SignedBytes")]
    public async Task<SignatureResultModel> CompleteV2(
        string token,
        CompleteSignatureRequest request)
    {
        // A temporary file takes the place of the memory buffer here. It is disposed when the
        // method returns, after the file returner has finished with it.
        using var tempFile = tempFileProvider.Create();

        var result = await completeSignatureAsync(token, request.Signature, tempFile.Stream);

        // Writing leaves the stream positioned after the PDF, so it is rewound before the file
        // returner reads it.
        tempFile.Rewind();

        var file = await fileReturner.GetLegacyFileAsync(tempFile.Stream, "application/pdf", request.ForceBlobResult);

        return new SignatureResultModel
        {
            Certificate = mc.ToModel(result.cert),
            CallbackArgument = result.callbackArgument,
            SignatureFile = file,
        };
    }

    private async Task<(Pki.PKCertificate cert, string? callbackArgument)> completeSignatureAsync(
        string token,
        byte[]? signature,
        Stream outStream)
    {
        // The token is resolved to a state ID and the state is loaded before any permission check,
        // because the check is made against that specific signature state.
        var documentSignature = await entitiesRepository.GetRequiredDocumentSignatureStateAsync(
            remoteTokenProvider.GetRemoteSignatureStateId(token));

        // Completion reuses the start permission, checked on the loaded state; the completion
        // routes carry no permission attribute of their own.
        await authorizationService.RequirePermissionAsync(
            User, documentSignature, Api.Permissions.PadesSignatures_Start);

        var (cert, callbackArgument) = await signatureCompatibilityService.CompleteSignatureAsync(
            documentSignature,
            signature,
            outStream
            );
        return (cert, callbackArgument);
    }

    /// <summary>
    /// Open an already existing signature
    /// </summary>
    [HttpPost("Api/PadesSignatures/Open")]
    public async Task<PadesSignatureModel> OpenSignature(
        OpenSignatureRequestModel request
        )
    {
        // The service is told to expect application/pdf content; the signers it returns are then
        // mapped one by one to the legacy PAdES signer model.
        var source = await signatureCompatibilityService.OpenSignatureAsync(request, "application/pdf");
        return new PadesSignatureModel
        {
            Signers = source.Signers.ConvertAll(sm => mc.ToLegacyPades(sm)),
        };
    }
}
