/*
 * Returns a task that finishes only when the token is cancelled, ending as canceled; with a token
 * that cannot be cancelled, it never finishes.
 */
using System.Threading.Tasks;

namespace System.Threading;

public static class CancellationTokenExtensions {
    extension(CancellationToken ct) {
        // docs: https://learn.microsoft.com/en-us/dotnet/api/system.threading.tasks.task.delay#system-threading-tasks-task-delay(system-int32-system-threading-cancellationtoken)
        public Task WhenCancelled() => Task.Delay(-1, ct);
    }
}
