/*
 * Holds a scanned document's fields, copied once from a DocumentModel, together with the
 * IScannerService that created it. The shortcut methods pass the document's Id back to that
 * service to fetch links, streams or bytes for the file and its metadata file.
 */
using Melsano.Scanner.Api;
using Melsano.Scanner.Api.Documents;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Scanner.Client
{
    public class Document
    {
        internal IScannerService Client { get; private set; }
        public Guid Id { get; private set; }
        public HashAlgorithmAndValue Hash { get; private set; }
        public string FileName { get; private set; }
        public long ContentLength { get; private set; }
        public string ContentType { get; private set; }
        public DescriptiveMetadata DescriptiveMetadata { get; private set; }
        public AdministrativeMetadata AdministrativeMetadata { get; private set; }

        /// <summary>
        /// Only this property has a public setter. Changing it affects this object alone; none of
        /// the methods here send it back to the service.
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// This constructor is internal, so instances come from the client (GetDocumentAsync, or
        /// ScanSession's document list) and never from callers.
        /// </summary>
        internal Document(IScannerService client, DocumentModel model)
        {
            Client = client;

            Id = model.Id;
            // The hash model is dereferenced here, so a model without a hash throws a
            // NullReferenceException during construction.
            Hash = new HashAlgorithmAndValue(model.Hash);
            FileName = model.FileName;
            ContentLength = model.ContentLength;
            ContentType = model.ContentType;
            DescriptiveMetadata = model.DescriptiveMetadata;
            AdministrativeMetadata = model.AdministrativeMetadata;
            Uid = model.Uid;
        }

        public Task<string> GetDownloadLinkAsync() =>
            Client.GetDocumentDownloadLinkAsync(Id);
        
        public Task<Stream> OpenReadAsync() =>
            Client.OpenReadDocumentAsync(Id);

        public Task<byte[]> GetContentAsync() =>
            Client.GetDocumentContentAsync(Id);

        public Task<string> GetMetadataFileDownloadLinkAsync() =>
            Client.GetDocumentMetadataFileDownloadLinkAsync(Id);

        public Task<Stream> OpenReadMetadataFileAsync() =>
            Client.OpenReadDocumentMetadataFileAsync(Id);

        public Task<byte[]> GetMetadataFileContentAsync() =>
            Client.GetDocumentMetadataFileContentAsync(Id);
    }
}
