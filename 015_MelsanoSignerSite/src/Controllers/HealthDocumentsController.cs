/*
 * Serves two anonymous endpoints for health documents. The first is a short link that redirects to
 * the document page. The second checks a document in order: it needs a type, must be concluded,
 * and must have at least one signer, each valid and with a signing time. The first failed check
 * returns a model carrying its message. Once every check passes, it downloads the signed file and
 * reads the mark data embedded in it. It then merges the last signer's name and signing time into
 * the returned info.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

[ApiController, Route("api/health-documents")]
public class HealthDocumentsController: BusinessController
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
    /// Acessa o documento de saúde no formato HTML
    /// </summary>
    /// <param name="key">A chave do documento</param>
    /// <response code="404">Documento não existe</response>
    [AllowAnonymous, HttpGet("/hd/{key}")]
    public IActionResult GetHealthDocument(string key)
    {
        // The key is passed through unchanged and is not looked up here.
        return Redirect($"/health-document/{key}");
    }

    /// <summary>
    /// Verifica se as informações do documento são válidas
    /// </summary>
    /// <response code="404">Documento não existe</response>
    [AllowAnonymous]
    [HttpGet("keys/{key}/validation")]
    public async Task<HealthDocumentValidationModel> GetValidationInformation(string key)
    {
        try
        {
            // The caller's IP address is passed along with the key on every validation lookup.
            var signaturesInfo = await this.documentService.GetSignaturesInfoAsync(key, this.RemoteIpAddress);
            // Type is checked for null first so that Type.Value further down cannot throw.
            if (signaturesInfo.Document.Type == null)
            {
                return new HealthDocumentValidationModel("Tipo de documento inválido");
            }

            if (!signaturesInfo.Document.IsConcluded)
            {
                return new HealthDocumentValidationModel("Documento possui ações pendentes");
            }

            if (signaturesInfo.Document.Signers.Count < 1)
            {
                return new HealthDocumentValidationModel("Documento não possui assinaturas");
            }

            // Every signer must pass this check, which is what guarantees that SigningTime.Value
            // on the last signer below is not null.
            if (signaturesInfo.Document.Signers.Any(s => !s.ValidationResults.IsValid || s.SigningTime == null))
            {
                return new HealthDocumentValidationModel("A assinatura está inválida");
            }

            // The earlier count check keeps Last() from throwing on an empty signer list.
            var signer = signaturesInfo.Document.Signers.Last();

            // Only the file stream is used; the using block below disposes it after the mark data
            // has been read.
            var (file, _, _) = await this.documentService.GetDocumentFileAsync(signaturesInfo.Document.Id, DocumentDownloadTypes.SignaturesAppended, false, false);
            using (file)
            {
                var mark = this.documentMarkService.ReadHealthDocumentData(file);
                // The signer's certificate subject name replaces whatever professional name the
                // mark carried.
                mark.Professional.Name = signer.SubjectName;
                return new HealthDocumentValidationModel
                {
                    IsValid = true,
                    Info = new HealthDocumentInfoModel
                    {
                        Key = key.Replace("-", string.Empty),
                        Name = signaturesInfo.Document.Name,
                        SignatureDate = signer.SigningTime.Value,
                        Type = signaturesInfo.Document.Type.Value,
                        Professional = mark.Professional,
                        Items = mark.Items
                    }
                };
            }
        }
        catch (ApiException ex)
        {
            // Service errors come back as an invalid result with the service's message instead of
            // an error status.
            return new HealthDocumentValidationModel(ex.ErrorMessage);
        }
    }
}
