using System;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Attribute informing if an api command requires licensing
    /// </summary>
    public class CommandAttribute : Attribute
    {
        /// <summary>
        /// By default a command needs no licence check and is open to every product level.
        /// </summary>
        public CommandAttribute()
        {
            VerifyLicense = false;
            RestrictedToProductLevel = ProductLevels.Undefined;
        }

        /// <summary>
        /// Gets or sets a value indicating if method requires licensing. Default value is false
        /// </summary>
        public bool VerifyLicense { get; set; }

        /// <summary>
        /// Gets or sets a value indicating that the method should be restricted solely to the given product level. Default value is Undefined.
        /// </summary>
        public ProductLevels RestrictedToProductLevel { get; set; }
    }
}
