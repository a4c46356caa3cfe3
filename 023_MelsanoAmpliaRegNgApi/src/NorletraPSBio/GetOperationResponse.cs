/*
 * Collection operation type, its state string and the body parts it asks to verify.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class GetOperationResponse
    {
        public BiometricCollectionOperationTypes Operation { get; set; }

        public string State { get; set; }

        public List<BodyPartVerify> BodyPartsToVerify { get; set; }
    }
}
