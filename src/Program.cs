/*
 * Entry point: logs the start, runs the algorithm engine on the command-line arguments and
 * disposes it, then sets the process exit code to the engine's result only when that result is
 * nonzero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Brimerel.Xcalibur.External.DataProcess
{

    [ExcludeFromCodeCoverage]
    class Program
    {
        static void Main(string[] args)
        {
            
            GlobalLogger.Instance.LogInformation("** External process begin **");

            AlgorithmEngine algorithmEngine = new AlgorithmEngine(GlobalLogger._logger);
            int result = algorithmEngine.LoadAndRun(args);
            algorithmEngine.Dispose();
            if (result != 0)
            {

                Environment.Exit(result);


            }
        }
    }
}
