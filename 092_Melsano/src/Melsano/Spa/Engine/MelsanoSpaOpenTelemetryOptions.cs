#nullable enable

using System;
using System.Collections.Generic;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;

namespace Melsano.Spa.Engine
{
    /// <summary>
    /// OpenTelemetry options of the engine
    /// </summary>
    public class MelsanoSpaOpenTelemetryOptions
    {
        /// <summary>
        /// Enables or disables the OTLP exporter ('null' to keep the default behavior)
        /// </summary>
        public bool? EnableOtlpExporter { get; set; }

        /// <summary>
        /// Additional configuration of the tracer provider
        /// </summary>
        public Action<TracerProviderBuilder>? ConfigureTracing { get; set; }

        /// <summary>
        /// Additional configuration of the meter provider
        /// </summary>
        public Action<MeterProviderBuilder>? ConfigureMetrics { get; set; }

        /// <summary>
        /// Additional trace sources
        /// </summary>
        public IList<string> AdditionalTraceSources { get; } = new List<string>();
    }
}
