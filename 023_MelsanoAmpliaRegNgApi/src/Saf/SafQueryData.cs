/*
 * Query body selecting SAF features by a nullable list of ids.
 */
#nullable enable

using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafQueryData
{
	public List<Guid>? Features { get; set; }
}
