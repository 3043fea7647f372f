/*
 * Checks the unit types, positions, FSMath and LimitedStack against known values. These include
 * conversions between scales, the text forms of latitude and longitude, the distance and bearing
 * from Heathrow to Kennedy, and the centre of a group of positions. Most numbers are compared to a
 * set count of decimals or within a tolerance, so small rounding in the conversions still passes.
 */
using System;
using System.Linq;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;
using Xunit;

namespace Duenna.Tests.Common
{
    public class UnitsTests
    {
        private static readonly GeoPosition Heathrow = new GeoPosition(51.4775, -0.461389);
        private static readonly GeoPosition Kennedy = new GeoPosition(40.639751, -73.778925);

        [Fact]
        public void Units_ConvertBetweenTheirScales()
        {
            Assert.Equal(3280.84, Altitude.FromMetres(1000).TotalFeet, 2);
            // 1000 hPa is 13.25 hPa below standard, which at roughly 30 ft per hPa raises 1000 ft
            // to about 1390.
            Assert.Equal(1390, Altitude.GetPressureAltitude(1000, Pressure.FromHectopascals(1000)).TotalFeet, tolerance: 5);
            // Standard temperature at 5000 ft is about 5 °C, so 25 °C is about 20 degrees warm,
            // which adds roughly 2,360 ft.
            Assert.Equal(7364, Altitude.GetDensityAltitude(5000, Pressure.FromHectopascals(1013.2), 25).TotalFeet, tolerance: 5);
            Assert.Equal(194.384, Velocity.FromMetresPS(100).TotalKnots, 3);
            Assert.Equal(0.8, Velocity.FromMach(0.8).TotalMACH, 6);
            Assert.Equal(1000, Velocity.FromFPM(1000).TotalFPM, 6);
            Assert.Equal(29.92, Pressure.FromHectopascals(1013.25).TotalinHG, 2);
            Assert.Equal(220.462, Mass.FromKilograms(100).TotalPounds, 2);
            Assert.Equal(212, Temperature.FromCentigrade(100).Fahrenheit, 6);
            Assert.Equal(0, Temperature.FromKelvin(273.15).Centigrade, 6);
            Assert.Equal(1.852, Distance.FromNauticalMiles(1).TotalKilometres, 6);
            // 6 ft is 72 in * 0.0254 = 1.8288 m, which rounds to 1.83.
            Assert.Equal(1.83, Distance.FromFeetAndInches(6, 0).TotalMetres, 2);
        }

        [Fact]
        public void Positions_PrintAndMeasureBetweenRealAirports()
        {
            // 0.4775 * 60 = 28.65 minutes, and 0.65 * 60 = 39 seconds.
            Assert.Equal("N51° 28' 39.000\"", Heathrow.Lat.ToString());
            Assert.Equal("W000° 27' 41.000\"", Heathrow.Long.ToString());
            // 0.639751 * 60 = 38.385 minutes; with the first argument false, the sign is a minus
            // rather than a hemisphere letter.
            Assert.Equal("-40° 38.385'", new Latitude(-40.639751).ToString(false, "m", 3));
            Assert.Equal("073.7789*", Kennedy.Long.ToString(false, "d", 4).Substring(1));
            // Longitudes outside ±180 wrap by 360, so 190 becomes -170 and -190 becomes 170.
            Assert.Equal(-170, new Longitude(190.0).DecimalDegrees, 6);
            Assert.Equal(170, new Longitude(-190.0).DecimalDegrees, 6);

            Assert.Equal(2991.06, Heathrow.DistanceTo(Kennedy).TotalNauticalMiles, 1);
            Assert.Equal(287.93, Heathrow.BearingTo(Kennedy), 1);
            Assert.Equal(0, Heathrow.BearingTo(Heathrow));
            Assert.Equal(Cardinal.N, new GeoPosition(51.5775, -0.461389).DirectionFrom(Heathrow));
            Assert.Equal(Cardinal.E, new GeoPosition(51.4775, -0.2).DirectionFrom(Heathrow));

            // A plain average of 179 and -179 would give 0; the centre is expected on the 180th
            // meridian, the short way between the two points.
            var centre = GeoPosition.GetCentralGeoPosition(new[] { new GeoPosition(10, 179), new GeoPosition(10, -179) });
            Assert.Equal(180, Math.Abs(centre.Long.DecimalDegrees), 6);
            Assert.Equal(Heathrow, GeoPosition.GetCentralGeoPosition(new[] { Heathrow }));
        }

        [Fact]
        public void FSMath_And_LimitedStack()
        {
            // The result is the signed shortest turn: 350 to 10 is +20, 10 to 350 is -20, and an
            // exact reversal gives +180.
            Assert.Equal(20, FSMath.CalculateHeading(350, 10));
            Assert.Equal(-20, FSMath.CalculateHeading(10, 350));
            Assert.Equal(180, FSMath.CalculateHeading(270, 90));
            Assert.Equal(500, FSMath.Max(Altitude.FromFeet(500), Altitude.FromFeet(200)).TotalFeet);
            Assert.Equal(300, FSMath.Max((Velocity)250, (Velocity)300).TotalKnots);

            var stack = new LimitedStack<int>(3);
            // With a capacity of 3, pushing 4 drops the oldest item, 1, and ToArray lists the
            // items from the top.
            foreach (var i in new[] { 1, 2, 3, 4 })
                stack.Push(i);
            Assert.Equal(new[] { 4, 3, 2 }, stack.ToArray());
            Assert.Equal(4, stack.Pop());
            Assert.Equal(3, stack.Peek());
            stack.Clear();
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
        }
    }
}
