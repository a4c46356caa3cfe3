/*
 * Adds no members, so completion results come entirely from FailableResponse with
 * RestBioCompleteFailures.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class RestBioCompleteResponse : FailableResponse<RestBioCompleteFailures>;
