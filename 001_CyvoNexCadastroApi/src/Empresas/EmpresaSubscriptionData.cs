/*
 * Holds company subscription input: name, alias and CNPJ, all as plain strings.
 */
namespace CyvoNex.Cadastro.Api.Empresas
{
    public class EmpresaSubscriptionData
    {
        public string Nome { get; set; }
        public string Alias { get; set; }
        public string Cnpj { get; set; }
    }
}
