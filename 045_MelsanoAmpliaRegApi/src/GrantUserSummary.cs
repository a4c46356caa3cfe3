/*
 * Plain summary of a user's name, CPF, email and phone as strings.
 */
namespace Melsano.AmpliaReg.Api
{
    public class GrantUserSummary
    {
        public string Name { get; set; }
        public string Cpf { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
