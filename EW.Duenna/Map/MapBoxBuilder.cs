/*
 * Gets a map picture of a flown path from Mapbox. GetMap thins the path with Thin, encodes it
 * through EncodePolyline and Encode, and builds a Static Images request in the outdoors style with
 * an automatic view. It then downloads the picture and returns a standalone Bitmap that the caller
 * disposes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DORLERO.FlightSimulator.Common.Units;

namespace EW.Duenna.Map
{
    /// <summary>
    /// Asks the Mapbox Static Images API for a picture of a flown path. The base address is the
    /// setting MapBoxUrl.
    /// </summary>
    public class MapBoxBuilder
    {
        private const int MAX_POINTS = 100;
        private readonly string accessToken;

        private MapBoxBuilder(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public static MapBoxBuilder CreateBuilder(string accessToken) => new MapBoxBuilder(accessToken);

        public Image GetMap(IList<GeoPosition> path, int width, int height)
        {
            // The MapBoxUrl setting is read on every call and, when present, replaces the default
            // host; a trailing slash is trimmed below.
            var baseUrl = ConfigurationManager.AppSettings["MapBoxUrl"] ?? "https://api.mapbox.com";
            var polyline = Uri.EscapeDataString(EncodePolyline(Thin(path)));
            var url = $"{baseUrl.TrimEnd('/')}/styles/v1/mapbox/outdoors-v11/static/path-3+f44-0.9({polyline})/auto/{width}x{height}?access_token={Uri.EscapeDataString(accessToken)}";

            // Image.FromStream needs its stream to stay open, so the map is copied into a new
            // Bitmap before the stream is disposed.
            using (var client = new WebClient())
            using (var stream = new MemoryStream(client.DownloadData(url)))
            using (var map = Image.FromStream(stream))
                return new Bitmap(map);
        }

        /// <summary>
        /// At most MAX_POINTS positions, the first and the last kept, and at least two.
        /// </summary>
        private static IList<GeoPosition> Thin(IList<GeoPosition> path)
        {
            // step is count / 99 rounded up, so keeping every step-th index leaves at most 99
            // points, and adding the last one makes at most 100. With 250 points the step is 3,
            // the kept indexes run from 0 to 249, and the last point is already in. With 100
            // points the step is 2, leaving 50 points, so index 99 is added. A single point is
            // added again to make two.
            var step = (path.Count + MAX_POINTS - 2) / (MAX_POINTS - 1);
            var points = path.Where((p, i) => step <= 1 || i % step == 0).ToList();
            if (points.Count < 2 || !points.Last().Equals(path.Last()))
                points.Add(path.Last());
            return points;
        }

        /// <summary>
        /// The encoded polyline format (five decimals) the API takes for a path.
        /// </summary>
        private static string EncodePolyline(IEnumerable<GeoPosition> points)
        {
            var result = new StringBuilder();
            long lastLat = 0, lastLong = 0;
            foreach (var point in points)
            {
                // Positions become integers to five decimals, so 51.47123° becomes 5147123. Each
                // point after the first is sent as its change from the point before.
                long lat = (long)Math.Round(point.Lat.DecimalDegrees * 1e5);
                long lng = (long)Math.Round(point.Long.DecimalDegrees * 1e5);
                Encode(lat - lastLat, result);
                Encode(lng - lastLong, result);
                lastLat = lat;
                lastLong = lng;
            }
            return result.ToString();
        }

        private static void Encode(long value, StringBuilder result)
        {
            // The sign is folded in first, then the value is written in 5-bit groups, lowest
            // first, each plus 63 and with 0x20 set while more groups follow. So 0 gives '?', 1
            // gives 'A' and -1 gives '@', while 100 becomes 200 and is written as 'g' then 'E'.
            value = value < 0 ? ~(value << 1) : value << 1;
            while (value >= 0x20)
            {
                result.Append((char)((0x20 | (value & 0x1f)) + 63));
                value >>= 5;
            }
            result.Append((char)(value + 63));
        }
    }
}
