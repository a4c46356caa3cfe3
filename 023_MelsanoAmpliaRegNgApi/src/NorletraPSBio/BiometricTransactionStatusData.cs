/*
 * Status of one biometric transaction: identifiers, dates kept as strings, operator, fraud
 * confirmation, operation, three separate status strings, last stage, optional authentication and
 * signature statuses, and its stage history.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class BiometricTransactionStatusData
    {
        public string Tcn { get; set; }

        public string Idn { get; set; }

        public string CreatedDate { get; set; }

        public string Operator { get; set; }

        public string Agr { get; set; }

        public bool ConfirmedFraud { get; set; }

        public string ConfirmedBy { get; set; }

        public NorletraPSBioOperationTypes Operation { get; set; }

        public string LocalStatus { get; set; }

        public string PsbioStatus { get; set; }

        public string CacheStatus { get; set; }

        public StageTypes LastStage { get; set; }

        public BiometricAuthenticationStatusTypes? BiometricAuthenticationStatus { get; set; }

        public DigitalSignatureStatusTypes? DigitalSignatureStatus { get; set; }

        public List<TransactionStage> Stages { get; set; }

        /// <summary>
        /// Self-referencing, so a related transaction can nest its own related transaction to any
        /// depth.
        /// </summary>
        public BiometricTransactionStatusData RelatedTransaction { get; set; }
    }
}
