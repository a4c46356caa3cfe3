/*
 * One stamp export record: number, stamp count, export time, owning subscription id,
 * StampExportTypes value and the file location string.
 */
using System;

namespace FendaVan.Servicos.Api.StampExport
{
    public class StampExportModel
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public int StampCount { get; set; }
        public DateTimeOffset DateExported { get; set; }
        public Guid SubscriptionId { get; set; }
        public StampExportTypes ExportType { get; set; }
        public string FileLocation { get; set; }
    }
}
