namespace FendaVan.Servicos.Api.Prices
{
    /// <summary>
    /// Prices that apply to the selected service provider, together with its readiness.
    /// </summary>
    public class PricesModel
    {
        /// <summary>
        /// Preço / Assinatura WEB
        /// </summary>
        public decimal WebSignature { get; set; }

        /// <summary>
        /// Preço / Registro em Blockchain
        /// </summary>
        public decimal BlockchainRegistry { get; set; }

        /// <summary>
        /// The selected service provider is fully ready to provide public services? (CAs, Peers and Relying Party)
        /// </summary>
        public bool ProviderReady { get; set; }
    }
}
