/*
 * Job on the low queue that takes a token and a transfer data blob name.
 */
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("low")]
    public interface IDeleteSignatureProcessJob
    {
        Task RunAsync(string token, string transferDataBlobName, IJobCancellationToken ct);
    }
}
