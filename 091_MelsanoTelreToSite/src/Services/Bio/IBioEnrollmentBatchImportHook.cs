using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio {
    /// <summary>
    /// Instance-level seam around a batch import.
    /// </summary>
    public interface IBioEnrollmentBatchImportHook {
        /// <summary>
        /// Called after a batch blob is moved and before verification begins, in that order.
        /// </summary>
        Task AfterMoveAsync(Guid batchId, string blobName);
        Task BeforeVerificationAsync(Guid batchId);
    }
}
