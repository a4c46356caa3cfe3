/*
 * Completion failures valued 1 to 3: Failed, Incomplete, Aborted.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio
{
    public enum RestBioCompleteFailures
    {
        Failed = 1,
        Incomplete,
        Aborted
    }
}
