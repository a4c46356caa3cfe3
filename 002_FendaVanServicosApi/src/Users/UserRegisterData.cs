/*
 * Registration input with only name, Cpf and email address.
 */
namespace FendaVan.Servicos.Api.Users
{
    public class UserRegisterData
    {
        public string Name { get; set; }

        public string Cpf { get; set; }

        public string EmailAddress { get; set; }
    }
}
