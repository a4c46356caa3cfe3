/*
 * Stored biometrics: verifiable body parts, Icao warnings and whether enrollment was approved.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class GetBiometricsResponse
    {
        public List<BodyPartVerify> BodyParts { get; set; }

        public List<string> IcaoWarnings { get; set; }

        public bool EnrollAproved { get; set; }
    }
}
