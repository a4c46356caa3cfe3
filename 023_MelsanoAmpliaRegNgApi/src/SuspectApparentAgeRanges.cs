/*
 * Apparent age bands numbered 1 to 3, each tagged with a short Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectApparentAgeRanges
  {
    [Code("-30")]
    YoungerThan30 = 1,
    [Code("30~50")]
    Between30And50 = 2,
    [Code("50+")]
    OlderThan50 = 3
  }
}
