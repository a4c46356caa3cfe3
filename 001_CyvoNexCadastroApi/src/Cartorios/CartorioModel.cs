/*
 * Extends the office summary with the municipality, address, holder user, CNJ holder name, email
 * and phones.
 */
using CyvoNex.Cadastro.Api.Users;
using System.Collections.Generic;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class CartorioModel : CartorioSummary
    {
        public MunicipioModel Municipio { get; set; }
        public AddressData Endereco { get; set; }
        public UserModel Titular { get; set; }
        public string NomeTitularCnj { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Phone entries here carry a Guid Id, which the CartorioTelefoneData entries in the data
        /// shape lack.
        /// </summary>
        public List<CartorioTelefoneModel> Telefones { get; set; }
    }
}
