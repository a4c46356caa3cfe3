/*
 * Fail reasons are numbered 1 to 4, so zero names no member.
 */
namespace FendaVan.Servicos.Api.CAActivation
{
    public enum CAActivationFailReasons
    {
        CpfMismatch = 1,
        PolicyNotAcceptable,
        ValidationFailed,
        OwnerNotSet
    }
}
