/*
 * Lists nationality kinds, numbered from 1, so the default 0 matches no member.
 */
namespace Melsano.SerproClient.Api;

public enum Nacionalidade
{
    Brasileiro = 1,
    BrasileiroNaturalizado,
    Estrangeiro,
    BrasileiroNascinoNoExterior,
}
