/*
 * Inheritance chain from PriceTableData to PriceTableSummary to PriceTableModel adds an ID, then a
 * deletion flag.
 */
using System;

namespace FendaVan.Servicos.Api.PriceTable
{
    public class PriceTableModel : PriceTableSummary
    {
        public bool CanDelete { get; set; }
    }


    public class PriceTableSummary : PriceTableData
    {
        public Guid Id { get; set; }
    }
}
