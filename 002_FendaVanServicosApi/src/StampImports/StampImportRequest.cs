/*
 * Wraps the UploadModel reference of the stamps file to import.
 */
namespace FendaVan.Servicos.Api.StampImports
{
    public class StampImportRequest
    {
        public UploadModel StampsFile { get; set;}
    }

}
