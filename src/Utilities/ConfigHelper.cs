using System.Configuration;

namespace Mirara.Utilities
{
    /// <summary>
    /// Reads the appSettings of the config file.
    /// </summary>
    public static class ConfigHelper
    {
        public static string AppSettings(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
