/*
 * Input naming a signer by Name and Cpf, both unvalidated strings.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Signers
{
    public class SignerData
    {
        public string Name { get; set; }
        public string Cpf { get; set; }
    }
}
