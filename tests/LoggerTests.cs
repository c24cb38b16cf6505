/*
 * Checks that ConfigureLogger routes both Serilog's static Log and the builder's ILogger into one
 * file, inside a Logs folder that the test never creates.
 */
using System.IO;
using Logger.Serilog;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesToTheFileGivenAndThroughTheBuildersLogging()
        {
            string folder = Directory.CreateTempSubdirectory("lcs-logs-").FullName;
            string logPath = Path.Combine(folder, "Logs", "InstallerUI.log");
            var builder = WebApplication.CreateBuilder();

            SerilogSetup.ConfigureLogger(builder, logPath);
            Log.Information("Through Serilog's Log");
            // The message goes through the built app's logger, and the app is disposed before
            // CloseAndFlush flushes and closes the file, so the file can then be read and deleted.
            using (var app = builder.Build())
            {
                app.Services.GetRequiredService<ILogger<LoggerTests>>().LogInformation("Through the builder's logging");
            }
            Log.CloseAndFlush();

            string log = File.ReadAllText(logPath);
            Assert.Contains("Through Serilog's Log", log);
            Assert.Contains("Through the builder's logging", log);
            Directory.Delete(folder, true);
        }
    }
}
