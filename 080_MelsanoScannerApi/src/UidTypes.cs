/*
 * Uid formats tagged with Codes, where only Guid has an explicit value, so the rest count on from
 * it (AlphaCode12 = 2 through AlphaCode25 = 9) and inserting a member shifts every later number.
 */
using Melsano.DataAnnotations;

namespace Melsano.Scanner.Api;

public enum UidTypes
{
    [Code("GUID")]
    Guid = 1,
    [Code("AC12")]
    AlphaCode12,
    [Code("AC12_2")]
    AlphaCode12In2Groups,
    [Code("AC12_4")]
    AlphaCode12In4Groups,
    [Code("AC16")]
    AlphaCode16,
    [Code("AC20")]
    AlphaCode20,
    [Code("AC20_4")]
    AlphaCode20In4Groups,
    [Code("AC24")]
    AlphaCode24,
    [Code("AC25")]
    AlphaCode25
}
