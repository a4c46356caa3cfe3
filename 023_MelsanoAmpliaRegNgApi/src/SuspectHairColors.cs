/*
 * Hair colors are numbered from 0 rather than 1, so Dark is this enum's default value.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectHairColors
  {
    [Code("DRK")]
    Dark = 0,
    [Code("BLN")]
    Blonde = 1,
    [Code("RED")]
    Red = 2,
    [Code("GRY")]
    Grey = 3,
    [Code("WHT")]
    White = 4
  }
}
