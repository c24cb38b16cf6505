using Microsoft.AspNetCore.Builder;
using Serilog;

namespace Logger.Serilog
{
    public static class SerilogSetup
    {
        /// <summary>
        /// Sets Serilog's Log.Logger to write to the file given, and hands it to the builder's logging when a builder is given.
        /// </summary>
        public static void ConfigureLogger(WebApplicationBuilder builder, string logPath)
        {
            // Replaces whatever logger was set before, so every later static Log call writes to
            // this file.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(logPath)
                .CreateLogger();
            // A null builder is allowed; then only the static Log.Logger writes to the file.
            builder?.Logging.AddSerilog(Log.Logger);
        }
    }
}
