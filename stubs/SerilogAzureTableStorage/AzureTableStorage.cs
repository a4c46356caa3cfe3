// Stand-in for the key-generator contract of the NuGet package Serilog.Sinks.AzureTableStorage (not served
// here; Azure Table logging does not run on these machines): the interface the engine's (092) table key
// generators implement, and the sink options they are handed. The sink itself is not here.
using Serilog.Events;

namespace Serilog.Sinks.AzureTableStorage
{
    /// <summary>The sink's options as the key generators receive them (they read none).</summary>
    public class AzureTableStorageSinkOptions
    {
    }

    /// <summary>Gives each log event's table partition key and row key.</summary>
    public interface IKeyGenerator
    {
        string GeneratePartitionKey(LogEvent logEvent, AzureTableStorageSinkOptions options);

        string GenerateRowKey(LogEvent logEvent, AzureTableStorageSinkOptions options);
    }
}
