/*
 * Output view of a suspect: an identifier, a creation timestamp with offset, the eight nullable
 * traits, a stored face file model and the top flag.
 */
using System;

using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Suspects
{
  public class SuspectSummary
  {
    public Guid Id { get; set; }

    public DateTimeOffset CreationDate { get; set; }

    public SuspectSkinColors? SkinColor { get; set; }

    public SuspectGenders? Gender { get; set; }

    public SuspectApparentAgeRanges? ApparentAgeRange { get; set; }

    public SuspectHairTypes? HairType { get; set; }

    public SuspectEyeColors? EyeColor { get; set; }

    public SuspectHairColors? HairColor { get; set; }

    public SuspectDisabilityTypes? DisabilityType { get; set; }

    public SuspectBodySignals? BodySignal { get; set; }

    /// <summary>
    /// FaceBiometrics here is a FileModel, whereas registration takes an UploadModel.
    /// </summary>
    public FileModel FaceBiometrics { get; set; }

    public bool IsTop { get; set; }
  }
}
