using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// PaymentMethods holds free strings that are not checked against any known set, and it is null
    /// when unset.
    /// </summary>
    public class IuguConfigModel
    {
        /// <summary>
        /// Defines the account id.
        /// </summary>
        public string AccountId { get; set; }
        /// <summary>
        /// Defines if test mode is enabled.
        /// </summary>
        public bool TestMode { get; set; }
        /// <summary>
        /// Defines the payment methods available.
        /// </summary>
        public List<string> PaymentMethods { get; set; }
    }
}
