namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Blockchain registry information
    /// </summary>
    public class BlockchainRegistryModel : BlockchainRegistrySummary
    {
        /// <summary>
        /// Details about the blockchain transaction associated to the registry
        /// </summary>
        public BlockchainTransactionModel BlockchainTransaction { get; set; }
    }
}
