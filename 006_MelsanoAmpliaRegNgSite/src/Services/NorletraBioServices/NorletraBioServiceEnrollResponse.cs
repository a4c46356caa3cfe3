using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;


public class NorletraBioServiceEnrollResponse
{
    /// <summary>
    /// Provider's subject id. Verify and delete address the subject by the agent's EnrollmentId.
    /// </summary>
    public string Uuid { get; set; }

    // CPF do usuario que pertence a RA
    public string Code { get; set; }

    // Id da RA
    public string ApplicationId { get; set; }
}
