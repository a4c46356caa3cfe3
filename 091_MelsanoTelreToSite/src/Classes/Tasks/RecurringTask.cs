/*
 * Runs a subclass's RunAsync over and over on a dedicated long-running thread. Between runs it
 * waits up to Schedule, but wakes early when Trigger is called or the cancellation token is
 * signalled. After each run it records whether the run succeeded and when it ended. Start creates
 * the subclass instance and launches the loop.
 */
namespace Melsano.TelreTo.Site.Classes.Tasks
{
    using NLog;
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Task that runs recurringly every Schedule. It accepts an event that fires it to run immediately.
    /// </summary>
    public abstract class RecurringTask
    {
        protected abstract TimeSpan Schedule { get; }
        protected abstract string Name { get; }
        protected abstract Task RunAsync(CancellationToken ct);

        private bool _success;
        /// <summary>
        /// The setter also stamps LastExecution, so LastExecution is the end time of the last
        /// completed run, whether it succeeded or failed.
        /// </summary>
        public bool Success
        {
            get => _success;
            private set
            {
                _success = value;
                LastExecution = DateTimeOffset.Now;
            }
        }
        public DateTimeOffset? LastExecution { get; private set; }

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private void work(CancellationToken ct)
        {
            string location = Util.GetCurrentLocation(); // location probably won't change
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    logger.Debug("Task " + Name + " started at " + location);
                    var sw = Stopwatch.StartNew();
                    try
                    {
                        // starting a separate task here so we can use async/await and never switch back to the original context. like an ASP.NET HTTP request.
                        Task.Run(() => RunAsync(ct)).GetAwaiter().GetResult();
                        Success = true;
                    }
                    catch (TaskCanceledException)
                    {
                        throw; // app shutdown
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Task " + Name + " error at " + location);
                        Success = false;
                    }
                    logger.Debug($"Task {Name} finished at {location} in {sw.Elapsed} {(Success ? "successfully" : "with errors")}");

                    // The wait begins only after a run ends. For example, with a 10-minute
                    // Schedule and a 2-minute run, the next start comes about 12 minutes after the
                    // previous start. A Trigger call made during a run leaves the event set, so
                    // the next wait returns at once.
                    WaitHandle.WaitAny(new[] { triggerEvent, ct.WaitHandle }, Schedule);
                }
            }
            catch (TaskCanceledException)
            {
            }
            logger.Debug("Task " + Name + " stopped");
        }

        /// <summary>
        /// An auto-reset event that starts unsignalled, so each Set releases exactly one wait.
        /// </summary>
        private EventWaitHandle triggerEvent = new EventWaitHandle(false, EventResetMode.AutoReset);


        public void Trigger()
        {
            triggerEvent.Set();
        }

        /// <summary>
        /// Needs a public parameterless constructor, since Activator.CreateInstance&lt;TTask&gt;
        /// throws without one. It returns the instance immediately, and the continuation logs Fatal
        /// if the loop itself faults.
        /// </summary>
        public static TTask Start<TTask>(CancellationToken ct) where TTask : RecurringTask
        {
            var task = Activator.CreateInstance<TTask>();

            Task.Factory.StartNew(() => task.work(ct), TaskCreationOptions.LongRunning)
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        logger.Fatal(t.Exception, "Task " + task.Name + " fatal error");
                    }
                    else
                    {
                        logger.Trace("Task " + task.Name + " exited gracefully");
                    }
                });
            return task;
        }
    }
}
