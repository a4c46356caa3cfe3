/*
 * Export request input selecting only which StampExportTypes value to produce.
 */
namespace FendaVan.Servicos.Api.StampExport
{
    public class StampExportData
    {
        public StampExportTypes ExportType { get; set; }
    }
}
