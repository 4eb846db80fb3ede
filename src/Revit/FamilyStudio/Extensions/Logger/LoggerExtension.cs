using Alreto.Common.RevitAPI;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Formatting.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace Alreto.Revit.FamilyStudio.Extensions.Logger
{
    /// <summary>
    /// The class sets up the application logger
    /// </summary>
    public static class LoggerExtension
    {
        /// <summary>
        /// The path to the folder where the log files will be placed
        /// </summary>
        private static readonly string BasePath = Path.Combine(PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion));

        /// <summary>
        /// The method creates logger parameters and 
        /// registers a logger to the program's dependency collection
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static IServiceCollection AddLogger(this IServiceCollection services)
        {
            // Each JSON event is followed by a comma and newline, so a day's file reads as a
            // comma-separated run of objects without enclosing brackets.
            var outPutFormatter = new JsonFormatter($",{Environment.NewLine}", false);
            var folder = Path.Combine(BasePath, "Logs");

            // The folder is created before the file sink is built so the first write has somewhere
            // to go.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Verbose is the global floor, so the trace listener's Verbose events reach the file
            // sink, which accepts Verbose.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.With<LineNumberEnricher>()
                .Enrich.FromLogContext()
                .Enrich.WithThreadId()
                .Enrich.WithExceptionDetails()
                .Enrich.WithMemoryUsage()                            
                .Enrich.WithThreadId()
                .WriteTo.Async(a => a.File(outPutFormatter,
                        Path.Combine(folder, "Log.json"),
                        LogEventLevel.Verbose,
                        1073741824,
                        null,
                        false,
                        false,
                        null,
                        RollingInterval.Day,
                        true,
                        31), 10000)
                .CreateLogger();

            // Added after Log.Logger is assigned so trace output goes to the configured logger.
            Trace.Listeners.Add(new SerilogTraceListener(Log.Logger));

            // Registered as a singleton so every consumer shares the one global logger.
            services.AddSingleton(Log.Logger);
            Log.Write(LogEventLevel.Debug, "Success logger detected");
            return services;
        }

        /// <summary>
        /// Class for enriching  the logger with the line number
        /// </summary>
        private class LineNumberEnricher : ILogEventEnricher
        {
            /// <summary>
            /// The frame depth of 8 is fixed; any change in how calls reach the logger moves it,
            /// and without symbols the line number is 0.
            /// </summary>
            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
            {
                // 8 - the number of the method corresponding to all previous calls of the logger
                var frame = new StackFrame(8, true);

                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("LineNumber", frame.GetFileLineNumber()));
            }
        }
    }
}
