/*
 * Captured biometrics: a body part list that must not be null, plus optional Icao and
 * fingerprint-absence justification texts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class BiometricsData
    {
        [Required]
        public List<BodyPartData> BodyParts { get; set; }

        public string IcaoJustification { get; set; }

        public string FingerprintAbsenceJustification { get; set; }
    }
}
