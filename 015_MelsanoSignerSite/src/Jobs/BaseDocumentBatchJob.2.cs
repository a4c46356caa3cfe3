using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Base class for jobs that process document batches, containing some common methods used by all those jobs.
    /// </summary>
    /// <typeparam name="TBatch">The type of the entity that represents the document batch (e.g. "SubmitBatch", "ElectronicSignatureBatch", "IcpSignatureBatch", etc)</typeparam>
    /// <typeparam name="TBatchArguments">The type representing the batch arguments (e.g. "SubmitBatchArguments")</typeparam>
    public abstract partial class BaseDocumentBatchJob<TBatch, TBatchArguments> : BaseJob
        where TBatch: DocumentBatch
        where TBatchArguments: IDocumentBatchArguments
    {
        /// <summary>
        /// Kept in the base class so that the shared batch-processing steps work against the same
        /// context that the derived job was given.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly DocumentRepository documentRepository;
        private readonly BlobStorage blobStorage;

        /// <summary>
        /// Batch configuration
        /// </summary>
        protected readonly IOptions<BatchesConfig> BatchesConfig;

        /// <summary>
        /// Returns the document batch with the given ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected abstract Task<TBatch> GetBatchAsync(Guid id);

        /// <summary>
        /// Returns the arguments of the given batch.
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        protected abstract Task<TBatchArguments> GetBatchArgumentsAsync(TBatch batch);

        /// <summary>
        /// Updates the status of the given batch to the given status. Returns the number of registers affected.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="nextStatus"></param>
        /// <returns></returns>
        protected abstract Task<int> TryUpdateBatchStatus(TBatch batch, DocumentBatchStatus nextStatus);



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="documentRepository"></param>
        /// <param name="loggerFactory"></param>
        /// <param name="batchesConfig"></param>
        public BaseDocumentBatchJob(AppDbContext dbContext, DocumentRepository documentRepository, 
            ILoggerFactory loggerFactory, IOptions<BatchesConfig> batchesConfig, 
            IExecutionLocator executionLocator, BlobStorage blobStorage)
            : base(loggerFactory, executionLocator)
        {
            // The derived job gets the same context instance and keeps its own reference, so any
            // change one side tracks is visible to the other and saved together.
            this.dbContext = dbContext;
            this.documentRepository = documentRepository;
            // This is exposed to derived jobs because they read per-batch flags such as
            // NotifyPendingActionsIndividually when deciding about notifications.
            this.BatchesConfig = batchesConfig;
            // The derived job writes batch results through this storage, so both classes must hold
            // the same instance.
            this.blobStorage = blobStorage;
        }
    }
}
