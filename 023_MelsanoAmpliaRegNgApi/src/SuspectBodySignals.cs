/*
 * Body marks and signals numbered 1 to 5, each tagged with a three-letter Code string through the
 * Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
  public enum SuspectBodySignals
  {
    [Code("UPP")]
    TattoosOrMarksOnUpperLimbs = 1,
    [Code("FAC")]
    TattosOrMarksOnFace = 2,
    [Code("MFH")]
    MissingFingersOnHands = 3,
    [Code("SPT")]
    SkinSpots = 4,
    [Code("SCR")]
    MarksSuchAsScars = 5
  }
}
