/*
 * Deferrable status wrapping a BioEnrollmentResponse, keyed by the enrollment's id.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Enrollments
{
    public class BioEnrollmentStatusModel : DeferrableOperationStatus<BioEnrollmentResponse>
    {
        public Guid EnrollmentId { get; set; }
    }
}
