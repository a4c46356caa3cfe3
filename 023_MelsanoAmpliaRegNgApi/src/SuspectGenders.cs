/*
 * Two gender values, 1 and 2, with one-letter Code strings.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectGenders
  {
    [Code("M")]
    Male = 1,
    [Code("F")]
    Female = 2
  }
}
