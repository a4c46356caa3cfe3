#nullable enable
namespace Melsano.AmpliaRegNg.Api.Reports;

/// <summary>
/// Plain DateTime with no offset; an omitted date binds as DateTime.MinValue.
/// </summary>
public class CumulativeCertificatesByTypeReportParameters
{
	/// <summary>
	/// Período final do relatório
	/// </summary>
	/// <example>2022-08-01</example>
	public DateTime EndDate { get; set; }
}
