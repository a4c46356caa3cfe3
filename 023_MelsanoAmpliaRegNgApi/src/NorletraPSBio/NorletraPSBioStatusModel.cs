/*
 * Biometric collection status whose ResolvedStatus prefers the related transaction's status over
 * its own. It sits alongside raw status strings, the operation, a Tcn and a fraud flag.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class NorletraPSBioStatusModel
    {
        public BiometricCollectionStatus? Status { get; set; }

        public string LocalStatus { get; set; }

        public string CacheStatus { get; set; }

        public string PsbioStatus { get; set; }

        public NorletraPSBioOperationTypes? Operation { get; set; }

        public string Tcn { get; set; }

        public bool ConfirmedFraud { get; set; }

        public NorletraPSBioStatusModel RelatedTransaction { get; set; }

        public BiometricCollectionStatus? ResolvedStatus
        {
            get
            {
                BiometricCollectionStatus? statusToResolve = Status;

                // Reads one level only. A related status of B replaces an own status of A, while a
                // related transaction that is missing or has no status keeps A.
                if (RelatedTransaction?.Status.HasValue ?? false)
                {
                    statusToResolve = RelatedTransaction.Status.Value;
                }

                return statusToResolve;
            }
        }
    }
}
