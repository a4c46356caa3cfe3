/*
 * Partitions log rows by the event's UTC day (yyyy-MM-dd); the row key is the fixed-width time of
 * day down to the tick, so rows sort in time order, plus a GUID to keep equal timestamps apart.
 */
using Serilog.Events;
using Serilog.Sinks.AzureTableStorage;

namespace Melsano.Spa.Engine;

public class AzureTableKeyGeneratorByDate : IKeyGenerator
{
    public string GeneratePartitionKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        return logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd");
    }

    public string GenerateRowKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        return $"{logEvent.Timestamp.UtcDateTime:HHmmssfffffff}__{Guid.NewGuid()}";
    }
}
