/*
 * Adds no members over FailableResponse with its video identification failure type.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class RestBioCompleteVideoIdentificationResponse : FailableResponse<RestBioCompleteVideoIdentificationFailures>;
