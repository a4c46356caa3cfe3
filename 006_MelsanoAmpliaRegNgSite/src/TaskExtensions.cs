using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site;

/// <summary>
/// Extension methods for System.Threading.Tasks.Task
/// </summary>
internal static class TaskExtensions
{
    /// <summary>
    /// Invokes Task.GetAwaiter().GetResult() directly if the task is already completed or otherwise waits on it through Task.Run,
    /// blocking the current thread and incurring on the penalties that it entails.
    /// </summary>
    /// <typeparam name="T">The expected return type of the task.</typeparam>
    /// <param name="task">Task to wait on.</param>
    /// <returns>The return value of the awaited Task.</returns>
    public static T EnsureCompleted<T>(this Task<T> task)
    {
        // A completed task is read directly. GetResult rethrows the original exception, not an
        // AggregateException.
        if (task.IsCompleted)
            return task.GetAwaiter().GetResult();

        // Blocks the calling thread until the task ends; the waiting happens on the Task.Run
        // proxy.
        return Task.Run(() => task).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Invokes Task.GetAwaiter().GetResult() directly if the task is already completed or otherwise waits on it through Task.Run,
    /// blocking the current thread and incurring on the penalties that it entails.
    /// </summary>
    /// <param name="task">Task to wait on.</param>
    public static void EnsureCompleted(this Task task)
    {
        // Same as the generic overload; faults surface as the original exception.
        if (task.IsCompleted)
        {
            task.GetAwaiter().GetResult();
            return;
        }

        Task.Run(() => task).GetAwaiter().GetResult();
    }
}
