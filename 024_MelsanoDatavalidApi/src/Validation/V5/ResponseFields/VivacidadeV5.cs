/*
 * Liveness outcomes in masculine and feminine spellings, with implicit values 0 to 3.
 */
namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    public enum VivacidadeV5
    {
        Possivelmente_Falsa,
        Possivelmente_Falso,
        Possivelmente_Verdadeiro,
        Possivelmente_Verdadeira
    }
}
