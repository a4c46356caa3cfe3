/*
 * SAF search made for an order, adding the searched person's and organization's identifiers, name
 * and email.
 */
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafSearchByOrderData : SafSearch
{
	public string? Cpf { get; set; }
	public string Name { get; set; } = null!;
	public string EmailAddress { get; set; } = null!;
	public string? Cnpj { get; set; }
	public string? OrganizationName { get; set; }
}
