/*
 * Body parts sent for evaluation, with no validation on the list.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class EvaluateBiometricsRequest
    {
        public List<BodyPartData> BodyParts { get; set; }
    }
}
