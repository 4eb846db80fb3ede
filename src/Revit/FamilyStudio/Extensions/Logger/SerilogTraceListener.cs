/*
 * Forwards System.Diagnostics trace output to a Serilog logger. Fail calls become Error events,
 * every Write or WriteLine becomes a Verbose event, and null input is dropped. The text is passed
 * as the message template, so braces in trace text are read as Serilog placeholders.
 */
using Serilog.Events;
using System.Diagnostics;

namespace Alreto.Revit.FamilyStudio.Extensions.Logger
{
    public class SerilogTraceListener : TraceListener
    {
        /// <summary>
        /// Every overload writes to this one logger, which is held for the listener's lifetime.
        /// </summary>
        private readonly Serilog.ILogger _logger;

        public SerilogTraceListener(Serilog.ILogger logger)
        {
            this._logger = logger;
        }

        public override void Fail(string message)
        {
            this._logger.Write(LogEventLevel.Error, message);
        }

        public override void Fail(string message, string detailMessage)
        {
            // The detailMessage argument is not written, so only message reaches the log.
            this._logger.Write(LogEventLevel.Error, message);
        }

        public override void Write(object o)
        {
            // Write and WriteLine log in the same way, each call as its own event, so several
            // Write calls meant as one line become separate events.
            if (o != null) this._logger.Write(LogEventLevel.Verbose, o.ToString());
        }

        /// <summary>
        /// The category argument is ignored in every overload, so categorized output is logged the
        /// same way as uncategorized output.
        /// </summary>
        public override void Write(object o, string category)
        {
            if (o != null) this._logger.Write(LogEventLevel.Verbose, o.ToString());
        }

        public override void Write(string message, string category)
        {
            if (message != null) this._logger.Write(LogEventLevel.Verbose, message);
        }

        public override void WriteLine(object o)
        {
            if (o != null) this._logger.Write(LogEventLevel.Verbose, o.ToString());
        }

        public override void WriteLine(object o, string category)
        {
            if (o != null) this._logger.Write(LogEventLevel.Verbose, o.ToString());
        }

        public override void WriteLine(string message, string category)
        {
            if (message != null) this._logger.Write(LogEventLevel.Verbose, message);
        }

        public override void WriteLine(string message)
        {
            if (message != null) this._logger.Write(LogEventLevel.Verbose, message);
        }

        public override void Write(string message)
        {
            if (message != null) this._logger.Write(LogEventLevel.Verbose, message);
        }
    }
}
