namespace Melsano.PgccService.OpenConsent
{
    /// <summary>OpenConsent options</summary>
    public class OpenConsentOptions : PgccServiceProviderOptions
    {
        /// <summary>Client company CNPJ (enterprise identification) - required for OpenConsent</summary>
        /// <remarks>Check https://openconsent.imonitore.com.br/ for the complete documentation</remarks>
        public string Cnpj { get; set; }

        /// <summary>Authentication secret - required for OpenConsent</summary>
        public string Secret { get; set; }

        /// <inheritdoc/>
        internal override string ProductionEndpoint => "https://api.openconsent.imonitore.com.br";

        /// <inheritdoc/>
        internal override string HomologationEndpoint => "https://hapi-openconsent.imonitore.com.br";
    }
}
