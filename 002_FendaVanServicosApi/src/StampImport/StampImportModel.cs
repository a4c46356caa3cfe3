/*
 * One stamp import record: number, importing agent and subscription ids, counts of stamps imported
 * and ignored, source file name and import time.
 */
using System;

namespace FendaVan.Servicos.Api.StampImport
{
    public class StampImportModel
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public Guid AgentId { get; set; }
        public Guid SubscriptionId { get; set; }
        public int StampsImported { get; set; }
        public int StampsIgnored { get; set; }
        public string FileName { get; set; }
        public DateTimeOffset DateImported { get; set; }
    }
}
