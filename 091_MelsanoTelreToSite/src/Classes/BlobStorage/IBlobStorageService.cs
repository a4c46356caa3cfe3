/*
 * Contract for blob storage keyed by Guid. A blob is written in one UploadAsync call or in parts:
 * BeginMultipartUploadAsync returns a ticket, each UploadPartAsync uses it with an MD5, and
 * EndMultipartUploadAsync closes the upload.
 */
using Hangfire;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Threading.Tasks;
using System.Web;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
	public interface IBlobStorageService {
		int PartSize { get; }
		Task<string> BeginMultipartUploadAsync(Guid id);
		Task<string> UploadPartAsync(Guid id, string ticket, int partNumber, Stream partStream, byte[] partMD5);
		Task EndMultipartUploadAsync(Guid id, string ticket, IEnumerable<UploadPart> parts);
		Task UploadAsync(Guid id, Stream content);
		Task<Stream> OpenReadAsync(Guid id);
		Task DeleteAsync(Guid id);
		Task<long> GetSizeAsync(Guid id);
	}
}
