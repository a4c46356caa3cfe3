namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Numbered implicitly from zero; appending keeps existing values, while inserting shifts them.
    /// </summary>
    public enum PaymentGatewayTypes
    {
        None,
        Iugu,
        EsputaPay
    }

    public class PaymentGatewayConfigModel
    {
        /// <summary>
        /// Defines if payment gateway integration is enabled.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Defines the payment gateway name.
        /// </summary>
        public PaymentGatewayTypes Gateway { get; set; }
    }
}
