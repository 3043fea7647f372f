using System.IO;

namespace DORLERO.FlightSimulator.AirportFinder.Properties
{
    /// <summary>
    /// The resources embedded in this assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The airport database (airports.bin).
        /// </summary>
        internal static byte[] airports
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("airports"))
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
