/*
 * Builds Azure Table keys for Serilog events. The partition is the event's SourceContext string,
 * or "(default)" when that property is missing, is not a string, or is empty. The row key is the
 * UTC tick count at write time, zero-padded to 18 digits so text order follows time order,
 * followed by a fresh GUID.
 */
using Serilog.Events;
using Serilog.Sinks.AzureTableStorage;

namespace Melsano.Spa.Engine;

public class AzureTableKeyGenerator : IKeyGenerator
{
    private const string DefaultPartitionKey = "(default)";

    public string GeneratePartitionKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        if (!logEvent.Properties.TryGetValue("SourceContext", out var value))
        {
            return DefaultPartitionKey;
        }

        var sourceContext = (value as ScalarValue)?.Value as string;
        if (!string.IsNullOrEmpty(sourceContext))
        {
            return sourceContext;
        }

        return DefaultPartitionKey;
    }

    public string GenerateRowKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        var ticks = DateTimeOffset.Now.UtcTicks;
        return $"{ticks:D18}__{Guid.NewGuid()}";
    }
}
