/*
 * Numbers phone kinds from 1 to 5, each with a three-letter code. An unset Tipo holds 0, which
 * matches no kind.
 */
using Melsano.DataAnnotations;

namespace CyvoNex.Cadastro.Api
{
    public enum TipoTelefone
    {
        [Code("FIX")] Fixo = 1,
        [Code("CEL")] Celular = 2,
        [Code("PAR")] Particular = 3,
        [Code("FAX")] Fax = 4,
        [Code("COM")] Comercial = 5
    }
}
