/*
 * Hair length categories numbered 1 to 4, each with a three-letter Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectHairTypes
  {
    [Code("BLD")]
    Bald = 1,
    [Code("SHT")]
    Short = 2,
    [Code("MED")]
    Medium = 3,
    [Code("LNG")]
    Long = 4
  }
}
