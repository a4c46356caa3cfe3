/*
 * Partitions log rows by the event's UTC hour (yyyy-MM-dd-HH); the row key is minutes, seconds and
 * seven fraction digits, fixed width so rows sort in time order within the hour, plus a GUID to
 * keep equal timestamps apart.
 */
using Serilog.Events;
using Serilog.Sinks.AzureTableStorage;

namespace Melsano.Spa.Engine;

public class AzureTableKeyGeneratorByHour : IKeyGenerator
{
    public string GeneratePartitionKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        return logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd-HH");
    }

    public string GenerateRowKey(LogEvent logEvent, AzureTableStorageSinkOptions options)
    {
        return $"{logEvent.Timestamp.UtcDateTime:mmssfffffff}__{Guid.NewGuid()}";
    }
}
