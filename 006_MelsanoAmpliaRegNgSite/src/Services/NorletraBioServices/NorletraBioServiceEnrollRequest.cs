using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;
/// <summary>
/// Body sent to the provider to create a subject with its fingers.
/// </summary>
public class NorletraBioServiceEnrollRequest
{
    // CPF do usuario que pertence a RA
    public string Code { get; set; }

    // Id da RA
    public string ApplicationId { get; set; }

    // Lista de digitais
    public List<BodyPartData> BodyParts { get; set; }
}
