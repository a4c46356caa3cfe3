
namespace Melsano.Signer.Site.Configuration
{
    public class BillingConfig
    {
        public bool Enabled { get; set; }
        public bool EnableInformationCheck { get; set; }
        public bool EnableInformationCheckForZeroValueInvoices { get; set; }
        public int MaxNumberOfAvailablePlansDisplayed { get; set; } = 20;

        /// <summary>
        /// True only when TrialPeriodDays is set and positive; null, zero or negative values
        /// disable the trial.
        /// </summary>
        public bool TrialPeriodEnabled 
        {
            get 
            {
                if (TrialPeriodDays != null)
                {
                    return TrialPeriodDays > 0;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Null means no trial period.
        /// </summary>
        public int? TrialPeriodDays { get; set; }

        public bool EnableBillingPlanHiring { get; set; }

        public bool AllowBasicUsersToViewOrganizationBillingInformation { get; set; }

        /// <summary>
        /// Define if invoices should add a extra 1 document if Envelope was created and the envelope product is not listed in the product summary.
        /// This is to prevent clients with old subscriptions from having huge numbers of overage documents in envelope transactions.
        /// </summary>
        public bool ConsiderEnvelopeAsDocumentInTransactionIfPriceNotDefined { get; set; } = true;

        /// <summary>
        /// Specifies whether to block the deletion of a subscription if it has unpaid invoices/payment debt.
        /// </summary>
        public bool BlockSubscriptionDeletionIfHasPaymentDebt { get; set; } = true;

    }
}
