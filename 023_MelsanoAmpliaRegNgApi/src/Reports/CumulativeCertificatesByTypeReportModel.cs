#nullable enable
namespace Melsano.AmpliaRegNg.Api.Reports;

/// <summary>
/// One item per certificate type; Items starts null until filled.
/// </summary>
public class CumulativeCertificatesByTypeReportModel
{
	public List<CumulativeCertificatesByTypeReportItem> Items { get; set; } = null!;
}

/// <summary>
/// Counts are taken at the end date. Operative includes expired, so Operative 10 with Expired 3
/// means 7 active.
/// </summary>
public class CumulativeCertificatesByTypeReportItem
{
	/// <summary>
	/// Nome do tipo de certificado
	/// </summary>
	/// <example>PF tipo A1</example>
	public string CertificateTypeName { get; set; } = null!;

	/// <summary>
	/// Total de certificados em estado operativo (ativo ou vencido) no final do período filtrado
	/// </summary>
	/// <example>123</example>
	public int Operative { get; set; }
	
	/// <summary>
	/// Total de certificados em estado expirado (vencido) no final do período filtrado
	/// </summary>
	/// <example>123</example>
	public int Expired { get; set; }
	
	/// <summary>
	/// Total de certificados revogados no final do período filtrado
	/// </summary>
	/// <example>123</example>
	public int Revoked { get; set; }
}
