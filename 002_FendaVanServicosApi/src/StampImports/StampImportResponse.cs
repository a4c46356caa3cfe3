/*
 * Import outcome: a Success flag, the StampImportModel record and an ErrorDescription string.
 */
using FendaVan.Servicos.Api.StampImport;

namespace FendaVan.Servicos.Api.StampImports
{
    public class StampImportResponse
    {
        public bool Success { get; set; }
        public StampImportModel StampImport { get; set; }
        public string ErrorDescription { get; set; }
    }
}
