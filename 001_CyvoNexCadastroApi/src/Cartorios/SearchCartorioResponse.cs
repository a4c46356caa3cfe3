/*
 * Pairs a Found flag with the office model produced by an office lookup.
 */
namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class SearchCartorioResponse
    {
        public CartorioModel Cartorio { get; set; }
        public bool Found { get; set; }
    }
}
