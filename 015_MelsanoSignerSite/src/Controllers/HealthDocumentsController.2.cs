/*
 * Serves health document endpoints: a short-link redirect and an anonymous validation check.
 * Validation loads the signature info for a key and rejects the document with a Portuguese message
 * if it has no type, has pending actions, has no signers, or has any invalid or undated signature.
 * It then reads health data embedded in the signed file and returns it with the last signer's name
 * and signing time. API failures come back as failed results rather than HTTP errors.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/health-documents")]
public class HealthDocumentsController : BusinessController
{
    private readonly DocumentService documentService;
    private readonly DocumentMarkService documentMarkService;

    public HealthDocumentsController(
        DocumentService documentService,
        DocumentMarkService documentMarkService,
        BusinessService businessService) : base(businessService)
    {
        this.documentService = documentService;
        this.documentMarkService = documentMarkService;
    }

    /// <summary>
    /// Short link: the absolute route /hd/{key} ignores the controller prefix and sends the caller
    /// to the site's health-document page.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("/hd/{key}")]
    public IActionResult GetHealthDocument(string key)
    {
        return base.Redirect($"/health-document/{key}");
    }

    [AllowAnonymous]
    [HttpGet("keys/{key}/validation")]
    public async Task<HealthDocumentValidationModel> GetValidationInformation(string key)
    {
        try
        {
            var signaturesInfo = await documentService.GetSignaturesInfoAsync(key, RemoteIpAddress);
            if (!signaturesInfo.Document.Type.HasValue)
            {
                return new("Tipo de documento inválido");
            }
            if (!signaturesInfo.Document.IsConcluded)
            {
                return new("Documento possui ações pendentes");
            }
            if (signaturesInfo.Document.Signers.Count < 1)
            {
                return new("Documento não possui assinaturas");
            }
            // Every signer must be valid and timestamped, so reading SigningTime.Value below
            // cannot throw.
            if (signaturesInfo.Document.Signers.Any(s =>
            !s.ValidationResults.IsValid || !s.SigningTime.HasValue))
            {
                return new("A assinatura está inválida");
            }
            // The last signer supplies the professional's name and the reported signature date.
            var signer = signaturesInfo.Document.Signers.Last();
            var (stream, _, _) = await documentService.GetDocumentFileAsync(
                signaturesInfo.Document.Id,
                DocumentDownloadTypes.Signed);
            // Ensures the signed file stream is disposed once the embedded data has been read.
            using var fileStream = stream;
            var healthDocument = documentMarkService.ReadHealthDocumentData(stream);
            // The name stored in the file is replaced by the signer's certificate subject name.
            healthDocument.Professional.Name = signer.SubjectName;
            // The key is returned without hyphens; for example, "ab-cd" becomes "abcd".
            return new()
            {
                IsValid = true,
                Info = new()
                {
                    Key = key.Replace("-", string.Empty),
                    Name = signaturesInfo.Document.Name,
                    SignatureDate = signer.SigningTime.Value,
                    Type = signaturesInfo.Document.Type.Value,
                    Professional = healthDocument.Professional,
                    Items = healthDocument.Items
                },
            };
        }
        catch (ApiException ex)
        {
            // Service errors surface as an invalid result carrying the API's message instead of an
            // exception.
            return new(ex.ErrorMessage);
        }
    }
}
