/*
 * Blocks until a task finishes and rethrows its original exception. A task that is not yet
 * complete is waited on through Task.Run instead of directly.
 */
using System.Threading.Tasks;

namespace Melsano.Pki.Util
{
	internal static class TaskExtensions
	{
		public static T EnsureCompleted<T>(this Task<T> task)
		{
			if (task.IsCompleted)
			{
				return task.GetAwaiter().GetResult();
			}
			return Task.Run(() => task).GetAwaiter().GetResult();
		}

		public static void EnsureCompleted(this Task task)
		{
			if (task.IsCompleted)
			{
				task.GetAwaiter().GetResult();
				return;
			}
			Task.Run(() => task).GetAwaiter().GetResult();
		}
	}
}
