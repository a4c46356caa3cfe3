/*
 * Spaces outgoing Iugu requests evenly so they stay within the configured requests per minute.
 * Reserve claims the next free time slot under a lock and returns how long to wait, and WaitAsync
 * sleeps for that long.
 */
using Hangfire;
using Melsano.Signer.Site.Services.Payments.Settings;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguRequestThrottle : IIuguRequestThrottle
    {
        private readonly IPaymentGatewaySettingsProvider _settings;
        private readonly TimeProvider _time;
        private readonly object _gate = new();
        /// <summary>
        /// MinValue makes the first caller's slot "now", so it gets no delay.
        /// </summary>
        private DateTimeOffset _nextSlot = DateTimeOffset.MinValue;

        public IuguRequestThrottle(IPaymentGatewaySettingsProvider settings, TimeProvider time)
        {
            _settings = settings;
            _time = time;
        }

        public async Task WaitAsync(CancellationToken ct = default)
        {
            var delay = Reserve();
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay, _time, ct);
            }
        }

        public TimeSpan Reserve()
        {
            var max = _settings.Get().Iugu.MaxRequestsPerMinute;
            // A limit of zero or less turns throttling off.
            if (max <= 0)
            {
                return TimeSpan.Zero;
            }

            // With 120 per minute the interval is 500 ms, so three simultaneous callers wait 0,
            // 500 and 1000 ms.
            var interval = TimeSpan.FromMinutes(1) / max;

            lock (_gate)
            {
                var now = _time.GetUtcNow();
                var slot = _nextSlot > now ? _nextSlot : now;
                _nextSlot = slot + interval;
                return slot - now;
            }
        }
    }
}
