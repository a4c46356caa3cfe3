/*
 * Holds user registration input: name, CPF, RG and email address, all as plain strings.
 */
namespace CyvoNex.Cadastro.Api.Users
{
    public class UserRegisterData
    {
        public string Name { get; set; }
        public string Cpf { get; set; }
        public string Rg { get; set; }
        public string EmailAddress { get; set; }
    }
}
