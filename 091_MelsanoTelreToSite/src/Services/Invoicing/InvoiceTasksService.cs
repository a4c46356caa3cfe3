/*
 * Starts background invoice processing. When invoicing is enabled and ProcessingTasks is positive,
 * it resolves one InvoiceProcessor per task and runs each on the thread pool with the
 * application-stopping token. The tasks are neither awaited nor stored, so Initialize returns at
 * once, and every call starts a new set.
 */
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Invoicing;

public class InvoiceTasksService
{
    private IOptions<InvoicingConfig> _config;
    private IHostApplicationLifetime _applicationLifetime;
    private IServiceProvider _serviceProvider;

    public InvoiceTasksService(IOptions<InvoicingConfig> config, IHostApplicationLifetime applicationLifetime, IServiceProvider serviceProvider)
    {
        _config = config;
        _applicationLifetime = applicationLifetime;
        _serviceProvider = serviceProvider;
    }

    public void Initialize()
    {
        // A zero or negative task count starts nothing, just as a disabled setting does.
        if (!_config.Value.Enabled || _config.Value.ProcessingTasks <= 0)
        {
            return;
        }

        for (var i = 0; i < _config.Value.ProcessingTasks; i++)
        {
            // Each loop iteration resolves its own instance, so three tasks get three processors,
            // unless the container registers InvoiceProcessor as a singleton.
            var processor = _serviceProvider.GetRequiredService<InvoiceProcessor>();
            Task.Run(async () => await processor.RunAsync(_applicationLifetime.ApplicationStopping));
        }
    }
}
