/*
 * Hangfire job contract that takes a string id. The second overload gets PerformContext from
 * Hangfire at run time, and expression trees can't omit optional arguments, so whoever enqueues it
 * must pass null explicitly.
 */
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs;

public interface IExpireDocumentJob
{
    Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct);
    Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct, PerformContext context = null);
}
