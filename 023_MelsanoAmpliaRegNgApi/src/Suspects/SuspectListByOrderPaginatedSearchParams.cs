/*
 * Paging parameters plus a required order number of at most 50 characters and eight optional trait
 * filters.
 */
using System.ComponentModel.DataAnnotations;

using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Suspects
{
  public class SuspectListByOrderPaginatedSearchParams : PaginatedSearchParams
  {
    [Required]
    [MaxLength(50)]
    public string OrderNumber { get; set; }

    /// <summary>
    /// Each trait filter is nullable, so it can be left null when no value for that trait is given.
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
