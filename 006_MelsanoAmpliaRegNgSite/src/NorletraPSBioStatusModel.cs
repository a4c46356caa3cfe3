/*
 * Merges the local, cache and PSBio status strings, plus a confirmed-fraud flag, into one
 * BiometricCollectionStatus.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site
{
    public class NorletraPSBioStatusModel
    {
        public string LocalStatus { get; set; }
        public string CacheStatus { get; set; }
        public string PsbioStatus { get; set; }
        public bool ConfirmedFraud { get; set; }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: confirmed fraud, error, fraud,
        /// canceled, duplicate, deleted, PSBio ok, then local or cache ok. Local Error with PSBio
        /// Ok gives Error. Cache is consulted only for fraud and ok. Local Ok alone gives
        /// Collected, not Approved. NotCollected is returned when nothing matches.
        /// </summary>
        public BiometricCollectionStatus ToBiometricCollectionStatus()
        {
            if (ConfirmedFraud)
                return BiometricCollectionStatus.Fraud;
            if (this.LocalStatus == Constants.NorletraPSBioStatusTypes.Error || this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Error)
                return BiometricCollectionStatus.Error;
            if (this.LocalStatus == Constants.NorletraPSBioStatusTypes.Fraud || this.CacheStatus == Constants.NorletraPSBioStatusTypes.Fraud || this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Fraud)
                return BiometricCollectionStatus.Rejected;
            if (this.LocalStatus == Constants.NorletraPSBioStatusTypes.Canceled || this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Canceled)
                return BiometricCollectionStatus.Canceled;
            if (this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Duplicate)
                return BiometricCollectionStatus.Duplicate;
            if (this.LocalStatus == Constants.NorletraPSBioStatusTypes.Deleted || this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Deleted)
                return BiometricCollectionStatus.Deleted;
            if (this.PsbioStatus == Constants.NorletraPSBioStatusTypes.Ok)
                return BiometricCollectionStatus.Approved;
            if (this.LocalStatus == Constants.NorletraPSBioStatusTypes.Ok || this.CacheStatus == Constants.NorletraPSBioStatusTypes.Ok)
                return BiometricCollectionStatus.Collected;
            return BiometricCollectionStatus.NotCollected;
        }
    }
}
