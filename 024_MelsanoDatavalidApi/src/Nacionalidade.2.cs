/*
 * Without EnumMember texts, the wire form is either the member name or a value from 1 to 4,
 * depending on serializer settings.
 */
namespace Melsano.Datavalid.Api
{
    public enum Nacionalidade
    {
        Brasileiro = 1,
        BrasileiroNaturalizado = 2,
        Estrangeiro = 3,
        BrasileiroNascinoNoExterior = 4,
    }
}
