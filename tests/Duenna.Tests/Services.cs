using System;
using System.Configuration;

namespace Duenna.Tests
{
    /// <summary>
    /// The online services stand-in, started once on the port the test config points at. Tests
    /// that use it belong to the FSUIPC collection, so none runs while another stops it.
    /// </summary>
    internal static class Services
    {
        public const string PublishedVersion = "9.8.7.6";

        private static readonly Lazy<global::OnlineServices.OnlineServices> services = new Lazy<global::OnlineServices.OnlineServices>(() =>
        {
            var started = new global::OnlineServices.OnlineServices(new Uri(ConfigurationManager.AppSettings["MapBoxUrl"]).Port, PublishedVersion);
            started.Start();
            return started;
        });

        public static global::OnlineServices.OnlineServices Instance => services.Value;

        public static void EnsureStarted() => services.Value.ToString();
    }
}
