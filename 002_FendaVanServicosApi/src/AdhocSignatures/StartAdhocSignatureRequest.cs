/*
 * Adds the file to upload to the base signature start request.
 */
namespace FendaVan.Servicos.Api.AdhocSignatures
{
    public class StartAdhocSignatureRequest : StartSignatureRequest
    {
        public UploadModel File { get; set; }
    }
}
