namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Names where code runs: the machine and the process.
/// </summary>
public class ExecutionLocator : IExecutionLocator
{
    public string GetCurrentLocation() => $"{Environment.MachineName}:{Environment.ProcessId}";
}
