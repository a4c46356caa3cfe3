/*
 * Two overloads expire a document from a blob storage id; the second also accepts Hangfire's
 * PerformContext, which defaults to null.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface IExpireDocumentJob
    {
        Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct);

        Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct, PerformContext context = null);
    }
}
