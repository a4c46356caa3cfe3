using System.Threading.Tasks;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio {
    /// <summary>
    /// Splits enrollment into two phases: a session is created from the request, then EnrollAsync
    /// enrolls the face image against that session.
    /// </summary>
    public interface IBioEnrollmentBatchEntryEnroller {
        /// <summary>
        /// Session-only phase.
        /// </summary>
        Task<BioEnrollmentSession> CreateSessionAsync(Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentRequest request);

        /// <summary>
        /// The enrollment itself — <paramref name="faceImage"/> is the entry's image blob.
        /// </summary>
        Task<BioEnrollmentSession> EnrollAsync(BioEnrollmentSession session, Melsano.TelreTo.Api.BlobModel faceImage);
    }
}
