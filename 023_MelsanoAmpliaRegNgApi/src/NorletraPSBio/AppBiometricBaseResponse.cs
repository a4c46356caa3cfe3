using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    /// <summary>
    /// Result of a biometric step: the failure, if any, and the body parts whose quality was too low.
    /// </summary>
    public class AppBiometricBaseResponse : FailableResponse<AppBiometricBaseFailures>
    {
        public List<BodyPartTypes> LowQualityBodyParts { get; set; }
    }
}
