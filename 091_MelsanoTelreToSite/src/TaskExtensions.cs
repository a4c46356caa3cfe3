/*
 * Block the caller until a Task or ValueTask finishes and return its result. Results are read
 * through GetAwaiter().GetResult(), so a failure rethrows the original exception rather than an
 * AggregateException.
 */
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site
{
    public static class TaskExtensions
    {
        public static T EnsureCompleted<T>(this Task<T> task)
        {
            // An already completed task is read directly; otherwise the wait goes through a
            // Task.Run wrapper.
            return task.IsCompleted ? task.GetAwaiter().GetResult() : Task.Run(() => task).GetAwaiter().GetResult();
        }
        public static void EnsureCompleted(this Task task)
        {
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
            }
            else
            {
                Task.Run(() => task).GetAwaiter().GetResult();
            }
        }
        public static T EnsureCompleted<T>(this ValueTask<T> task)
        {
            // The pending path converts the ValueTask with AsTask, so it is consumed only once.
            return task.IsCompleted
                ? task.GetAwaiter().GetResult()
                : Task.Run(() => task.AsTask()).GetAwaiter().GetResult();
        }
        public static void EnsureCompleted(this ValueTask task)
        {
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
            }
            else
            {
                Task.Run(() => task.AsTask()).GetAwaiter().GetResult();
            }
        }
    }
}
