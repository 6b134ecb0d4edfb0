/*
 * Provides one process-wide logger, built once from logging.json in the folder of the executing
 * assembly, with console and file output configured from its Logging section. Instances hold no
 * state of their own; every ILogger member forwards to the shared static logger.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;

namespace Brimerel.Xcalibur.External.DataProcess
{
    /// <summary>
    /// Global logging class used for Serilog logging
    /// Loads log configuration file from directory of this executing assembly
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class GlobalLogger : ILogger
    {
        // Default instance
        public static readonly ILogger _logger;

        public static ILogger Instance => _logger;

        /// <summary>
        /// Runs once before first use. Because the JSON file is not marked optional, a missing
        /// logging.json makes type initialization fail.
        /// </summary>
        static GlobalLogger()
        {
            var config = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                .AddJsonFile("logging.json").Build();
            var loggingSection = config.GetSection("Logging");
            var loggerFactory = new LoggerFactory();
            loggerFactory.AddConsole(loggingSection).AddFile(loggingSection);
            // Log entries are categorized under the Program type name, not GlobalLogger.
            _logger = loggerFactory.CreateLogger<Program>();
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return _logger.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return _logger.IsEnabled(logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            _logger.Log(logLevel, eventId, state, exception, formatter);
        }
    }
}
