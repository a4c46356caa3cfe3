/*
 * Two counters, UsedPendingCount and CanceledPendingCount, for stamp exports.
 */
namespace FendaVan.Servicos.Api.StampExport
{
    public class PendingExports
    {
        public int UsedPendingCount { get; set; }
        public int CanceledPendingCount { get; set; }
    }
}
