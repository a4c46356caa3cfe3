/*
 * One stamp code with its StampStatus and source import, plus separate date, export id and export
 * number slots for use and for cancellation; the Guid and date slots are nullable, so they can
 * stay empty.
 */
using System;

namespace FendaVan.Servicos.Api.Stamps
{
    public class StampModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public StampStatus Status { get; set; }
        public string ImportNumber { get; set; }
        public Guid? ImportId { get; set; }
        public DateTimeOffset? DateUsed { get; set; }
        public DateTimeOffset? DateCancelled { get; set; }
        public Guid? UsedExportId { get; set; }
        public string UsedExportNumber { get; set; }
        public Guid? CanceledExportId { get; set; }
        public string CanceledExportNumber { get; set; }
    }
}
