namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Numbered implicitly from zero; None is the unset value.
    /// </summary>
    public enum ReceiptTypes
    {
        None,
        Fkt
    }

    public class InvoiceReceiptConfigModel
    {
        /// <summary>
        /// Defines if receipt integration is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Defines the receipt type.
        /// </summary>
        public ReceiptTypes ReceiptType { get; set; }
    }
}
