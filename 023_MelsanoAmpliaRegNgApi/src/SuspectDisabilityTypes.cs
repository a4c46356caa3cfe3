/*
 * Disability types numbered 1 to 5, each mapped to a three-letter Code through the Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectDisabilityTypes
  {
    [Code("WHL")]
    Wheelchair = 1,
    [Code("BLN")]
    Blind = 2,
    [Code("DEF")]
    Deaf = 3,
    [Code("MUT")]
    Mute = 4,
    [Code("LMP")]
    Limper = 5
  }
}
