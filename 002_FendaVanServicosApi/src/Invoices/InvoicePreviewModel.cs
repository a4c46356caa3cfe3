namespace FendaVan.Servicos.Api.Invoices
{
    /// <summary>
    /// Details about an invoice
    /// </summary>
    public class InvoicePreviewModel
    {
        /// <summary>
        /// Total notary cost
        /// </summary>
        public decimal TotalNotaryCost { get; set; }


        /// <summary>
        /// Total convenience cost
        /// </summary>
        public decimal TotalConvenienceCost { get; set; }
    }
}
