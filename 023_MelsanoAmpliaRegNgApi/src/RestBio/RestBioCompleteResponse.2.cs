/*
 * Result of completing a RestBio session, typed with its own failure values.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio
{
    public class RestBioCompleteResponse : FailableResponse<RestBioCompleteFailures>
    {
    }
}
