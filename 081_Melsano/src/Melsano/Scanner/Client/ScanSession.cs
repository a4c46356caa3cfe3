using Melsano.Scanner.Api;
using Melsano.Scanner.Api.ScanSession;
using System;
using System.Collections.Generic;

namespace Melsano.Scanner.Client
{
    /// <summary>
    /// A class representing a scan session and its results
    /// </summary>
    public class ScanSession
    {
        internal IScannerService Client { get; private set; }
        /// <summary>
        /// Id of the scan session
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Whether the session allows multiple documents to be scanned
        /// </summary>
        public bool Multifile { get; private set; }

        /// <summary>
        /// See corresponding property on <see cref="CreateScanSessionRequest"/>
        /// </summary>
        public bool MetadataInputEnabled { get; set; }

        /// <summary>
        /// See corresponding property on <see cref="CreateScanSessionRequest"/>
        /// </summary>
        public bool SignatureEnabled { get; set; }

        /// <summary>
        /// Outcome of the scan session
        /// </summary>
        public ScanSessionResults? Result { get; private set; }

        /// <summary>
        /// document results if Accepted
        /// </summary>
        public List<Document> Documents { get; private set; }

        /// <summary>
        /// model.Documents must be non-null. Each document shares this session's client.
        /// </summary>
        internal ScanSession(IScannerService client, ScanSessionModel model)
        {
            this.Client = client;

            Id = model.Id;
            Multifile = model.Multifile;
            MetadataInputEnabled = model.MetadataInputEnabled;
            SignatureEnabled = model.SignatureEnabled;
            Result = model.Result;
            // Documents are wrapped right away; none of their content is fetched here.
            Documents = model.Documents.ConvertAll(d => new Document(Client,d));
        }
    }
}
