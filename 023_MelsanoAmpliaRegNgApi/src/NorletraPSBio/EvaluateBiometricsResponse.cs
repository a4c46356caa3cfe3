/*
 * Evaluation result: body parts with quality scores plus Icao warning strings.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class EvaluateBiometricsResponse
    {
        public List<BodyPartQuality> BodyParts { get; set; }

        public List<string> IcaoWarnings { get; set; }
    }
}
