/*
 * An SAF feature type with its id, code, name and the list of values it groups.
 */
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafFeatureTypeModel
{
	public Guid Id { get; set; }
	public int Code { get; set; }
	public string Name { get; set; } = null!;        // Desc_tip_caracteristica
	public List<SafFeatureValueModel> Values { get; set; } = null!; // Valores
}
