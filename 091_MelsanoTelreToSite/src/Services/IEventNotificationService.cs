using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Application-wide event notification service.
    /// </summary>
    public interface IEventNotificationService
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Raises an event in the local and all other instances
        /// </summary>
        Task EmitAsync(string eventName);

        /// <summary>
        /// Waits for a locally or remotely raised event to be called.
        /// The notification table is queried every second for events raised by other instances. For notifications in the same instance notified via the Emit method,
        ///  the return is immediate.
        /// Cleanup of old notifications is performed as a background Hangfire job.
        /// </summary>
        Task WhenAsync(string eventName, CancellationToken ct = default);
    }
}
