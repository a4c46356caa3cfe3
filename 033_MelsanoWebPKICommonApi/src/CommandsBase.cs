using Melsano.Pki.RestrictedProductsLicenser;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Class that implements base Commands
    /// </summary>
    public abstract class CommandsBase
    {

        /// <summary>
        /// Construct a new instance of the <c>CommandsBase</c> class
        /// </summary>
        public CommandsBase()
        {            
            // Every instance runs this, but the licence is loaded only the first time.
            ConfigurePki();
        }

        /// <summary>
        /// The flag is not synchronized. Concurrent first constructions may each call LoadLicense.
        /// </summary>
        static bool pkiConfigured = false;

        /// <summary>
        /// Configure the PKI library
        /// </summary>
        public static void ConfigurePki()
        {
            if (!pkiConfigured)
            {
                ConfigurePkiLicense();
                // The flag is set only after the load succeeds, so a throwing load will be
                // attempted again next time.
                pkiConfigured = true;
            }
        }

        private static void ConfigurePkiLicense()
        {
            // The licence name and its Base64 content are resolved from protected strings at
            // runtime. Invalid Base64 throws a FormatException here.
            RestrictedProducts.LoadLicense(
                v.A(1508872888),
                System.Convert.FromBase64String(v.A(1508872865)),
                true);
        }
    }
}
