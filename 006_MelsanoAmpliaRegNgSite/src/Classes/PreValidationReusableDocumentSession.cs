using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Fields apply per step kind: liveness steps use LivenessSessionId, selfie steps MatchSessionId
/// and MatchLevel; unused ones stay at Guid.Empty or null.
/// </summary>
public class PreValidationReusableDocumentSession : ApiSession
{
	public Guid OrderId { get; set; }

	/// <summary>
	/// ID da sessão de liveness 3D da etapa atual (caso se refira a uma etapa de liveness).
	/// </summary>
	public Guid LivenessSessionId { get; set; }

	/// <summary>
	/// ID da sessão de match facial da etapa atual (caso se refira a uma etapa de selfie).
	/// </summary>
	public Guid MatchSessionId { get; set; }

    /// <summary>
    /// Nível de match facial do resultado (caso se refira a uma etapa de selfie).
    /// </summary>
    public int? MatchLevel { get; set; }


    /// <summary>
    /// ID dos dados do documento reutilizados, que contém a face do documento nivelada.
    /// </summary>
    public Guid FrontId { get; set; }

	/// <summary>
	/// Caso exista o verso do documento, esse campo guarda o ID dos dados do documento reutilizados, que contém a face do documento nivelada.
	/// </summary>
	public Guid? BackId { get; set; }

	/// <summary>
	/// Número de pedido de origem do documento utilizado, em caso de reutilização do documento.
	/// </summary>
	public string SourceOrderNumber { get; set; }

	/// <summary>
	/// BackId and MatchLevel are nullable, so absence stays null; the other Guids become
	/// Guid.Empty.
	/// </summary>
	public static PreValidationReusableDocumentSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<PreValidationReusableDocumentSession>(serialized);
	}
}
