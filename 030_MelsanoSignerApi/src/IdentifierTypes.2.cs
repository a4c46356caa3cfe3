/*
 * Identifier document kinds, several tied to a country, each paired with a Code string; Cpf is 0
 * and therefore the default.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum IdentifierTypes
    {
        [Code("CPF")] Cpf = 0,
        [Code("CYDETOR")] EcuadorCydetorId = 1,
        [Code("PCI")] ParaguayCedulaIdentidad = 2,
        [Code("RUC")] ParaguayRuc = 3,
        [Code("PPS")] ParaguayPassport = 4,
        [Code("PAS")] Passport = 5
    }
}
