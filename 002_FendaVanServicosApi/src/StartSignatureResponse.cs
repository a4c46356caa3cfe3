/*
 * Signature start result: Success, a Token, the ToSignHash bytes with their DigestAlgorithm name,
 * and validation results.
 */
namespace FendaVan.Servicos.Api
{
    public class StartSignatureResponse
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        public byte[] ToSignHash { get; set; }
        public string DigestAlgorithm { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
