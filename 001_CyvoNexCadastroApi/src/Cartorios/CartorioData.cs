/*
 * Holds notary office data as it is sent in: address, municipality link, names, CNS, email,
 * duties, phones and an access flag.
 */
using CyvoNex.Cadastro.Api.Users;
using System;
using System.Collections.Generic;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class CartorioData
    {
        /// <summary>
        /// Holds the holder as a plain subject string, while CartorioModel exposes the holder as a
        /// full UserModel.
        /// </summary>
        public string SubjectTitular { get; set; }

        public AddressData Endereco { get; set; }
        //id do município na tabela de municípios
        public Guid MunicipioId { get; set; }

        public string Nome { get; set; }
        public string NomeCompleto { get; set; }
        /// <summary>
        /// Because Cns is a non-nullable int, it is 0 when never set, unlike the int? Cns on
        /// CartorioSummary.
        /// </summary>
        public int Cns { get; set; }
        public string Email { get; set; }
        public IEnumerable<CartorioAtribuicoes> Atribuicoes { get; set; }
        public IEnumerable<CartorioTelefoneData> Telefones { get; set; }
        public bool HabilitarAcesso { get; set; }
    }
}
