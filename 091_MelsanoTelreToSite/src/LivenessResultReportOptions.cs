/*
 * Carries a liveness session, its status model and its stored result data together as one object
 * with settable properties and no logic.
 */
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Resources;
using System.Net.Mime;

namespace Melsano.TelreTo.Site
{
    public class LivenessResultReportOptions
    {
        /// <summary>
        /// Nothing here checks that the three values belong to the same session.
        /// </summary>
        public BioLivenessSession BioSession { get; set; }
        public LivenessSessionStatusModel LivenessStatus { get; set; }
        public BioSessionResultStorageData ResultData { get; set; }
    }
}
