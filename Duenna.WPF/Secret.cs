/*
 * Holds the map access key as ASCII bytes, which Startup turns back into text.
 */
using System.Collections.Generic;
using System.Text;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF
{
    class Secret : ISecret
    {
        public IList<byte> MapBoxKey { get; } = new List<byte>(Encoding.ASCII.GetBytes("MAPBOX_ACCESS_TOKEN"));
    }
}
