/*
 * Holds the same eight nullable traits as the search parameters and the register request, without
 * an order number or paging.
 */
namespace Melsano.AmpliaRegNg.Api.Suspects
{
  public class SuspectQueryData
  {
    public SuspectSkinColors? SkinColor { get; set; }

    public SuspectGenders? Gender { get; set; }

    public SuspectApparentAgeRanges? ApparentAgeRange { get; set; }

    public SuspectHairTypes? HairType { get; set; }

    public SuspectEyeColors? EyeColor { get; set; }

    public SuspectHairColors? HairColor { get; set; }

    public SuspectDisabilityTypes? DisabilityType { get; set; }

    public SuspectBodySignals? BodySignal { get; set; }
  }
}
