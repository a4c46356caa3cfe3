namespace Melsano.Amplia.Api.Orders
{
    /// <summary>
    /// Subject fields carried into issuance; PkiBrazil is null unless the Template defines ICP
    /// Brasil fields.
    /// </summary>
    public class OrderData
    {
        /// <summary>
        /// The Subject's name for use in issuance. Is the value of the configured field on the template used by the order.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Subject's Email Address for use in issuance.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Present when the associated Template is from Cryptotech and has any of its ICP Brasil fields specified, otherwise null.
        /// </summary>
        public PkiBrazilOrderFieldsModel PkiBrazil { get; set; }
    }
}
