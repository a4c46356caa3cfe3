/*
 * Input for registering a suspect: a top flag, an uploaded face image model and eight optional
 * traits.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Suspects
{
  public class SuspectRegisterRequest
  {
    /// <summary>
    /// Defaults to false when it is not set, since bool is a value type.
    /// </summary>
    public bool IsTop { get; set; }

    public UploadModel FaceBiometrics { get; set; }

    /// <summary>
    /// Each trait is nullable, so any of them may be left unset.
    /// </summary>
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
