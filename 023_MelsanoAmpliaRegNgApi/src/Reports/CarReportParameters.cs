/*
 * Holds the start and end of a report period as offset-aware timestamps.
 */
namespace Melsano.AmpliaRegNg.Api.Reports;

public class CarReportParameters
{
	public DateTimeOffset StartDate { get; set; }
	public DateTimeOffset EndDate { get; set; }
}
