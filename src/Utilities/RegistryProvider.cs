using Microsoft.Win32;

namespace Brimerel.Xcalibur.Service.Utilities
{
    public interface IRegistryProvider
    {
        (string installationPath, string listeningPort) GetLpeInfo();
    }

    /// <summary>
    /// Reads where the processing engine is installed and the port it listens on; a value that is
    /// not in the registry is null.
    /// </summary>
    public class RegistryProvider : IRegistryProvider
    {
        private const string LpeKey = @"SOFTWARE\Brimerel\Magellan\AcquireXEngine";

        public (string installationPath, string listeningPort) GetLpeInfo()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(LpeKey))
            {
                return (key?.GetValue("InstallationPath")?.ToString(), key?.GetValue("ListeningPort")?.ToString());
            }
        }
    }
}
