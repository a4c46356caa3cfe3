using Microsoft.Extensions.Logging;

namespace Commons.Tests;

/// <summary>
/// Keeps every formatted log line, for the providers whose only output is their log (the simulators).
/// </summary>
sealed class LogCapture : ILoggerProvider
{
    public List<string> Lines { get; } = new();

    public ILogger CreateLogger(string categoryName) => new Logger(this);

    public void Dispose() { }

    private sealed class Logger : ILogger
    {
        private readonly LogCapture owner;
        public Logger(LogCapture owner) => this.owner = owner;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            lock (owner.Lines) owner.Lines.Add(formatter(state, exception));
        }
    }
}
