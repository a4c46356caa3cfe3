/*
 * Result of completing RestBio video identification, typed with its own failure values.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio
{
    public class RestBioCompleteVideoIdentificationResponse : FailableResponse<RestBioCompleteVideoIdentificationFailures>
    {
    }
}
