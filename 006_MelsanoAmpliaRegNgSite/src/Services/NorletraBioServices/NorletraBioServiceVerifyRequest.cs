using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;

/// <summary>
/// Body for a one-to-one check of captured fingers against an enrolled subject.
/// </summary>
public class NorletraBioServiceVerifyRequest
{
    // identificador obtido na etapa de enroll
    public string Uuid { get; set; }

    // cpf do agente
    public string Code { get; set; }

    // Lista de digitais
    public List<BodyPartData> BodyParts { get; set; }
}
