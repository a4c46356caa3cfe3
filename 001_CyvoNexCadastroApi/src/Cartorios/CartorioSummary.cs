/*
 * Gives a minimal notary office view: id, optional CNS, three name variants, an access flag and
 * duties.
 */
using System;
using System.Collections.Generic;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class CartorioSummary
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a summary can exist without a CNS; null here is distinct from 0.
        /// </summary>
        public int? Cns { get; set; }
        public string Nome { get; set; }
        public string NomeCompleto { get; set; }
        public string NomeFormatado { get; set; }
        public bool AcessoHabilitado { get; set; }
        public IEnumerable<CartorioAtribuicoes> Atribuicoes { get; set; }
    }
}
