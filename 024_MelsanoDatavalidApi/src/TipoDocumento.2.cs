/*
 * Values run 1–4 with no EnumMember texts; 0 names no member.
 */
namespace Melsano.Datavalid.Api
{
    public enum TipoDocumento
    {
        Identidade = 1,
        Profissional = 2,        
        Passaporte = 3,
        Reservista = 4,
    }
}
