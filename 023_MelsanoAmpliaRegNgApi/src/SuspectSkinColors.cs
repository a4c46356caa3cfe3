/*
 * Skin colors numbered 1 to 5; the code WHT also appears in SuspectHairColors, so codes are unique
 * only within one enum.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectSkinColors
  {
    [Code("YLW")]
    Yellow = 1,
    [Code("WHT")]
    White = 2,
    [Code("IND")]
    Indigenous = 3,
    [Code("BCK")]
    Black = 4,
    [Code("BRW")]
    Brown = 5
  }
}
