// Stand-in for a Serilog memory-usage enricher, written for this project from the add-in's calls; not the original library.
// The add-in calls `.Enrich.WithMemoryUsage()` in LoggerExtension.cs, which imports only Serilog namespaces
// (Serilog, Serilog.Core, Serilog.Events, ...), so the extension method lives in namespace Serilog.
using System;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Enrichers
{
    /// <summary>
    /// Adds the property "MemoryUsage": the bytes the managed heap holds at the time of the event
    /// (GC.GetTotalMemory(false), which does not force a collection).
    /// </summary>
    public sealed class MemoryUsageEnricher : ILogEventEnricher
    {
        public const string MemoryUsagePropertyName = "MemoryUsage";

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent == null)
                throw new ArgumentNullException(nameof(logEvent));
            var bytes = GC.GetTotalMemory(false);
            logEvent.AddOrUpdateProperty(new LogEventProperty(MemoryUsagePropertyName, new ScalarValue(bytes)));
        }
    }
}

namespace Serilog
{
    using Serilog.Enrichers;

    public static class MemoryLoggerConfigurationExtensions
    {
        /// <summary>Adds a "MemoryUsage" property (managed heap bytes) to every log event.</summary>
        public static LoggerConfiguration WithMemoryUsage(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            if (enrichmentConfiguration == null)
                throw new ArgumentNullException(nameof(enrichmentConfiguration));
            return enrichmentConfiguration.With(new MemoryUsageEnricher());
        }
    }
}
