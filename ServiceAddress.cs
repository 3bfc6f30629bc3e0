using System.Configuration;

namespace BellaRia
{
    /// <summary>
    /// Addresses of the network services the program reaches, from the appSettings of its own
    /// configuration file (BellaRia.exe.config, from App.config). The defaults there are the real
    /// services; the start command and the tests point them at the stand-ins in stubs/. Read on each
    /// call, so a changed file takes effect at the next request.
    /// </summary>
    public static class ServiceAddress
    {
        public static string Get(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(ServiceAddress).Assembly.Location);
            return config.AppSettings.Settings[key].Value;
        }
    }
}
