/*
 * Pairs Nome with NomeCnj for one notary office, which CartorioId and NomeCartorio identify.
 */
using System;

namespace CyvoNex.Cadastro.Api.Backoffice
{
    public class TitularDivergenceModel
    {
        public string Nome { get; set; }
        public string NomeCnj { get; set; }
        public Guid CartorioId { get; set; }
        public string NomeCartorio { get; set; }
    }
}
