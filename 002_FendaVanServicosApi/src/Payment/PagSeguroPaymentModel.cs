namespace FendaVan.Servicos.Api.Payment
{
    /// <summary>
    /// Payment that is being processed by the PagSeguro service
    /// </summary>
    public class PagSeguroPaymentModel : PaymentModel
    {
        /// <summary>
        /// Unique identifier of the payment in the PagSeguro service
        /// </summary>
        public string Code { get; set; }


        /// <summary>
        /// The link that should be provided to the user so that he pays for this transaction
        /// </summary>
        public string PaymentLink { get; set; }


        /// <summary>
        /// The status of the transaction
        /// </summary>
        /// <remarks>Check XsdData/PaymentStatus.cs from Pag Seguro's SDK for known values</remarks>
        public int Status { get; set; }


        /// <summary>
        /// The reported payment holder's name
        /// </summary>
        public string CardHolder { get; set; }


        /// <summary>
        /// The reported credit card brand used for payment
        /// </summary>
        public string CardBrand { get; set; }
    }
}
