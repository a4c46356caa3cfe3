/*
 * Runs a two-step signature of a file, with every endpoint requiring CreateSignatures.
 * PrepareSignature resolves the file, builds the signature options and has BusinessService compute
 * what to sign plus a state, which it returns protected. The client signs and sends the signature
 * back with that state to SubmitSignature, which unprotects the state, has BusinessService finish,
 * and returns the signed document's model. Both steps obtain the protector from
 * CreateSignatureStateProtector, so the state must round-trip through the same protector. Archival
 * extension is handed straight to the business service.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller with the endpoints for digital signatures.
/// </summary>
[DocumentedApi]
[ApiController]
[Route("api/signature")]
[RequirePermission(Permissions.CreateSignatures)]
public class SignatureController : BusinessController
{
    private ILogger<SignatureController> logger;
    private IDataProtectionProvider dataProtectionProvider;
    private ModelConverter mc;
    private ScopedModelConverter scopedModelConverter;
    private FileResolver fileResolver;

    public SignatureController(ILogger<SignatureController> logger, BusinessService businessService,
        IDataProtectionProvider dataProtectionProvider, ModelConverter mc,
        ScopedModelConverter scopedModelConverter, FileResolver fileResolver
        )
        : base(businessService)
    {
        this.logger = logger;
        this.dataProtectionProvider = dataProtectionProvider;
        this.mc = mc;
        this.scopedModelConverter = scopedModelConverter;
        this.fileResolver = fileResolver;
    }

    /// <summary>
    /// Prepares a signature of the file with the given certificate (as 010's client calls it): what to
    /// sign and the protected state the completion below takes; a certificate that fails validation is
    /// answered with its results instead.
    /// </summary>
    [HttpPost]
    public async Task<PrepareSignatureResponse> PrepareSignature(PrepareSignatureRequest request)
    {
        // The file reference is normalized through FileResolver before the subject is built from
        // it.
        var subject = SignatureSubject.FromFile(await fileResolver.NormalizeAsync(request.File));
        var optionsData = new SignatureOptionsData { Type = request.SignatureType, Cms = request.CmsSignatureOptions, Pdf = request.PdfSignatureOptions, Xml = request.XmlSignatureOptions };
        // Only when PDF options carry a visual representation, that representation is split off
        // first and the thumbprint returned is stored in the options next to it.
        if (optionsData.Pdf?.VisualRepresentation != null)
            optionsData.PdfVisualRepImageThumbprint = await BusinessService.SplitPadesVisualRepresentationAsync(optionsData.Pdf.VisualRepresentation);
        // Only CertificateValidationException is turned into a response here; every other
        // exception propagates.
        try
        {
            // validateCertificate is true, so preparation asks for the certificate to be checked;
            // a failed check surfaces as the exception caught below.
            var (toSignAndState, certificate) = await BusinessService.PrepareSignatureAsync(subject, request.Certificate, request.SecurityContextId, request.DocumentKey, optionsData, validateCertificate: true);
            return new PrepareSignatureResponse
            {
                Success = true,
                Certificate = mc.ToModel(certificate),
                ToSign = mc.ToModel(toSignAndState.ToSign),
                State = dataProtectionProvider.CreateSignatureStateProtector().Protect(toSignAndState.State),
            };
        }
        catch (CertificateValidationException ex)
        {
            // Success is left at its default and ToSign and State are absent, so the client gets
            // the certificate and its validation results but nothing it could complete.
            return new PrepareSignatureResponse
            {
                Failure = PrepareSignatureFailures.CertificateValidationFailed,
                Certificate = mc.ToModel(ex.Certificate),
                ValidationResults = mc.ToModel(ex.ValidationResults),
            };
        }
    }

    /// <summary>
    /// Completes the signature operation. 
    /// </summary>
    [HttpPost("completion")]
    public async Task<DocumentModel> SubmitSignature(CompleteSignatureRequestV2 request)
    {
        // This must be the same protector PrepareSignature used to protect the state.
        var protector = dataProtectionProvider.CreateSignatureStateProtector();
        var state = protector.UnprotectExternal(request.State);
        var entity = await BusinessService.SubmitSignatureAsync(state, request.Signature);
        // The response is the document the finished signature belongs to, not the signature
        // itself.
        return await scopedModelConverter.ToModelAsync(entity.Document);
    }

    [HttpPost("archival-extension")]
    public Task<ExtendArchivalSignatureResponse> ExtendArchivalSignature(ExtendArchivalSignatureRequest request)
    {
        // The business service's task is returned directly without awaiting it here.
        return BusinessService.ExtendArchivalSignatureAsync(request);
    }
}
