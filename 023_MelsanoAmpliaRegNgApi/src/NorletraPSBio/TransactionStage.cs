/*
 * Transaction stage record in which Active and Inactive are independent flags, so nothing here
 * keeps them opposite.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class TransactionStage
    {
        public string Uuid { get; set; }

        public bool Active { get; set; }

        public string BiometricTransactionUuid { get; set; }

        public StageTypes? Stage { get; set; }

        public string CreatedDate { get; set; }

        public bool Inactive { get; set; }
    }
}
