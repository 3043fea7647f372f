using System;
using System.Configuration;

namespace Duenna.Tests
{
    /// <summary>
    /// The online services stand-in, started once on the port the test config points at.
    /// </summary>
    internal static class Services
    {
        private static readonly Lazy<global::OnlineServices.OnlineServices> services = new Lazy<global::OnlineServices.OnlineServices>(() =>
        {
            var started = new global::OnlineServices.OnlineServices(new Uri(ConfigurationManager.AppSettings["MapBoxUrl"]).Port);
            started.Start();
            return started;
        });

        public static void EnsureStarted() => services.Value.ToString();
    }
}
