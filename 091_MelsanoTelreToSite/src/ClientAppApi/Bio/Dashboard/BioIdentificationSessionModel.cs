/*
 * Dashboard view of an identification session: the liveness provider, an optional failure, and a
 * nullable identified subject id.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioIdentificationSessionModel : BioSessionModel, IFaceLivenessSessionModel
    {
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public BioIdentificationFailures? Failure { get; set; }
        public Guid? IdentifiedSubjectId { get; set; }
    }
}
