/*
 * Holds one phone entry as supplied, with number, extension, contact and type. It has no Id,
 * unlike CartorioTelefoneModel.
 */
using System.Security;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class CartorioTelefoneData
    {
        public string Telefone { get; set; }

        public string Ramal { get; set; }

        public string Contato { get; set; }

        public TipoTelefone Tipo { get; set; }
    }
}
