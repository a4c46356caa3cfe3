/*
 * Declares the background job contract for mailing completion notices about a signed document.
 */
using Hangfire;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    public interface INotifyCompletedActionsJob
    {
        Task RunNotifyCompletedSignatureAsync(Guid docId, List<String> emails, IJobCancellationToken ct);
    }
}
