/*
 * None is 0, the default; the others count up, EcuadorId being 3.
 */
using Grant.Id.Api.Attributes;

namespace Grant.Id.Api
{
    public enum ValidationOptions
    {
        [Code("NONE")] None,
        [Code("CPF")] Cpf,
        [Code("CNPJ")] Cnpj,
        [Code("ECUID")] EcuadorId
    }
}
