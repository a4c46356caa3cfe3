/*
 * Bundles a liveness session entity, its status model and its stored result data for building a
 * liveness result report.
 */
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class LivenessResultReportData
{
	public BioLivenessSession BioLivenessSession { get; set; }
	public LivenessSessionStatusModel LivenessStatus { get; set; }
	public BioSessionResultStorageData ResultData { get; set; }
}
