namespace Melsano.Signer.Site.Configuration
{
    public class BatchesConfig
    {
        /// <summary>
        /// The maximum number of documents to process in a single applicable batch.
        /// Any documents beyond this value will not be included in the current batch but will remain pending and eligible for inclusion in subsequent scheduled batches.
        /// </summary>
        public int MaxDocumentsInBatch { get; set; } = 50_000;

        /// <summary>
        /// Limit the number of items retrieved from the database when generating applicable batch items for each type of batch.
        /// Each type of batch (e.g. documents expiration) has its own applicable batch items.
        /// This configuration affects all applicable batch items for every type of batch definied.
        /// </summary>
        public int MaxItemsRetrievedFromDatabase { get; set; } = 10_000;

        /// <summary>
        /// Limit the number of items processed by each application round. Larger values help finishing the entire batch faster. But if a batch crashes for an unknown reason, it'll be all or nothing
        /// </summary>
        public int NumberDocumentsPerSignatureRound { get; set; } = 100;
        /// <summary>
        /// These round sizes bound how many items each round handles; smaller values mean more
        /// rounds for the same batch.
        /// </summary>
        public int NumberDocumentsPerExpirationRound { get; set; } = 100;
        public int NumberDocumentsPerDocumentsCreatedWebhookRound { get; set; } = 100;
        /// <summary>
        /// Generation rounds default to 10 items, a tenth of the signature and expiration rounds.
        /// </summary>
        public int NumberDocumentsPerGenerationRound { get; set; } = 10;
        public int NumberNotificationsCreatedPerRound { get; set; } = 30;

        /// <summary>
        /// Ignored if the DocumentSignaturesBatchSession has a non-null <see cref="DocumentSignaturesBatchSession.IsBatchItemsNotificationEnabled"/> field.
        /// </summary>
        public bool NotifyParticipantsDefaultValue { get; set; } = true;

        /// <summary>
        /// Ignored if the DocumentSignaturesBatchSession has a non-null <see cref="DocumentSignaturesBatchSession.NotifyPendingActionsIndividually"/> field.
        /// </summary>
        public bool NotifyPendingActionsIndividually { get; set; } = false;

        /// <summary>
        /// The maximum age, in <u>days</u>, for ongoing document batches that <b>already does not have completed/terminated properties</b> and has at least one item pending.
        /// Batches older than this are flagged as terminated to prevent creation of new batch items and optimize batch processing efficiency.
        /// Example: With a value of 5, batches will continue processing items for 5 days after creation, then stop accepting new items while finishing remaining items.
        /// </summary>
        public int MaxAgeForOnGoingDocumentBatchesInDays { get; set; } = 5;

        /// <summary>
        /// Limit the number of ongoing batches processed when verifying whether they should be terminated based on their age. This prevents overloading the system by processing too many batches at once.
        /// </summary>
        public int MaxOnGoingDocumentBatchesItemsRetrievedFromDatabase { get; set; } = 10;
    }
}
