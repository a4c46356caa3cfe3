/*
 * SAF search made by query, adding feature ids, a suspect flag and the agent who searched.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafSearchByQuery : SafSearch
{
	public List<Guid>? Features { get; set; }
	public bool Suspect { get; set; }
	public string AgentName { get; set; } = null!;
	public string? AgentIdentifier { get; set; }
}
