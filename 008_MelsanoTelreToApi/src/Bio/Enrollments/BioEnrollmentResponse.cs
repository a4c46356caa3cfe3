/*
 * Failable enrollment outcome: EnrollmentId sits on the response, while the enrolled SubjectId
 * travels in BioEnrollmentResult.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Enrollments
{
    public class BioEnrollmentResponse : FailableResponse<BioEnrollmentFailures, BioEnrollmentResult>
    {
        public Guid EnrollmentId { get; set; }
    }

    public class BioEnrollmentResult
    {
        public Guid SubjectId { get; set; }
    }
}
