using Melsano.WebPki.CommonApi;
using System;

namespace Melsano.WebPkiCore.Api
{
    public class CommandAttribute : Attribute
    {
        /// <summary>
        ///	Checks if license is valid
        /// </summary>
        public bool VerifyLicense { get; set; }

        /// <summary>
        ///	Restricts a method to be used only if the license is of a certain product level
        /// </summary>
        public ProductLevels RestrictedToProductLevel { get; set; }

        /// <summary>
        /// By default there is no license check and the default product level applies.
        /// </summary>
        public CommandAttribute()
        {
            VerifyLicense = false;
            RestrictedToProductLevel = default(ProductLevels);
        }
    }
}
