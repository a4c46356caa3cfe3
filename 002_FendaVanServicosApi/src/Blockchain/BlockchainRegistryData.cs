
namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// DTO for submitting a blockchain registry
    /// </summary>
    public class BlockchainRegistryData
    {
        /// <summary>
        /// Optional original file associated to the registry
        /// </summary>
        public UploadModel File { get; set; }

        /// <summary>
        /// Store the sent file informaction on the blockchain?
        /// </summary>
        public bool Store { get; set; }
    }
}
