/*
 * Two eye color values, 1 and 2, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectEyeColors
  {
    [Code("LGH")]
    Light = 1,
    [Code("DRK")]
    Dark = 2
  }
}
