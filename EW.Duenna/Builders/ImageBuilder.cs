/*
 * Draws a 600×450 validation picture of a finished flight. The map of data.FlightPath comes from
 * MapBoxBuilder and fills the top 378 pixels. If fetching or drawing the map throws, a grey block
 * with a note takes its place, so the picture is still built. Below the map go the route line and
 * four label/value rows, and the logo sits in the top-right corner.
 */
using System;
using System.Drawing;
using DORLERO.FlightSimulator.Common;
using EW.Duenna.Map;

namespace EW.Duenna.Builders
{
    /// <summary>
    /// Draws the validation image: the map of the flown path above a text panel. The panel's
    /// area right of x = 266 from y = 395 is left free for the online tracker.
    /// </summary>
    public class ImageBuilder
    {
        private const int WIDTH = 600;
        private const int HEIGHT = 450;
        private const int MAP_HEIGHT = 378;

        private readonly MapBoxBuilder mapBoxBuilder;
        private readonly Image logo;

        private ImageBuilder(MapBoxBuilder mapBoxBuilder, Image logo)
        {
            this.mapBoxBuilder = mapBoxBuilder;
            this.logo = logo;
        }

        public static ImageBuilder CreateBuilder(MapBoxBuilder mapBoxBuilder, Image logo) => new ImageBuilder(mapBoxBuilder, logo);

        public Image Build(MonitorData data)
        {
            // The caller owns the returned bitmap; only the Graphics object, the fonts and the
            // downloaded map are disposed here.
            var image = new Bitmap(WIDTH, HEIGHT);
            using (var gfx = Graphics.FromImage(image))
            using (var font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var bold = new Font("Microsoft Sans Serif", 12, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                gfx.Clear(Color.White);
                try
                {
                    // The map is requested and drawn at exactly WIDTH × MAP_HEIGHT, then disposed
                    // once it has been copied onto the picture.
                    using (var map = mapBoxBuilder.GetMap(data.FlightPath, WIDTH, MAP_HEIGHT))
                        gfx.DrawImage(map, 0, 0, WIDTH, MAP_HEIGHT);
                }
                catch (Exception)
                {
                    // Without a map the panel stays plain.
                    gfx.FillRectangle(Brushes.LightGray, 0, 0, WIDTH, MAP_HEIGHT);
                    gfx.DrawString("Map not available", font, Brushes.Black, 10, 10);
                }

                // The logo is drawn at its own size, 5 px from the top and right edges, on top of
                // the map.
                if (logo != null)
                    gfx.DrawImage(logo, WIDTH - logo.Width - 5, 5, logo.Width, logo.Height);

                var brush = Brushes.Black;
                // The route line sits at y 380, just under the map. Both airports must be
                // non-null; Airport.NullAirport prints as empty text.
                gfx.DrawString($"{data.DepartureAirport.ICAO} ({data.DepartureAirport.AirportName})  \u2192  {data.ArrivalAirport.ICAO} ({data.ArrivalAirport.AirportName})", bold, brush, 10, 380);
                string[] labels = { "Date:", "Duration:", "Distance:", "Status:" };
                string[] values =
                {
                    data.BatonGrabbed.ToLongString() + " UTC",
                    data.BatonDuration.ToString("hh\\:mm\\:ss"),
                    $"{data.BatonDistance.TotalNauticalMiles:N1} nm",
                    TextBuilder.StatusText(data.FlightStatus)
                };
                // The rows are 12 px apart at y 399, 411, 423 and 435, with labels at x 10 and
                // values at x 80.
                for (int i = 0; i < labels.Length; i++)
                {
                    gfx.DrawString(labels[i], font, brush, 10, 399 + i * 12);
                    gfx.DrawString(values[i], font, brush, 80, 399 + i * 12);
                }
            }
            return image;
        }
    }
}
