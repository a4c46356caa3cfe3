/*
 * One SAF feature value, which also carries TypeId and TypeName so it can be listed without its
 * SafFeatureTypeModel.
 */
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafFeatureValueModel
{
	public Guid Id { get; set; }
	public int Code { get; set; }// Valores.Cod_caracteristica
	public string Name { get; set; } = null!; // Valores.Tipo_caracteristica
	public Guid TypeId { get; set; }
	public string TypeName { get; set; } = null!;       // Valores.Desc_tip_caracteristica
}
