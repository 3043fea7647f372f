/*
 * Checks an airport finder that returns the database airport closest to a position for a given
 * simulator. The tests cover the full record and the database's version and date under a German
 * culture, answers that depend on the simulator edition passed, and a finder that keeps its
 * earlier answer until a call forces a new search. Each test builds its own finder, so cached
 * answers don't carry from one test to another.
 */
using System;
using System.Globalization;
using System.Threading;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Units;
using Xunit;

namespace Duenna.Tests.AirportFinder
{
    public class AirportFinderTests
    {
        private static readonly GeoPosition NearHeathrow = new GeoPosition(51.47, -0.45);
        /// <summary>
        /// This point is right beside London City, yet the editions that answer EGLL below get
        /// Heathrow, so for those editions London City is not among the airports searched.
        /// </summary>
        private static readonly GeoPosition NearLondonCity = new GeoPosition(51.50, 0.05);

        [Fact]
        public void FindClosestAirport_ReturnsTheRealClosestAirport()
        {
            // on a machine whose numbers have a decimal comma
            var culture = Thread.CurrentThread.CurrentCulture;
            // The finally block puts the old culture back, because the same thread may go on to
            // run other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var finder = new DORLERO.FlightSimulator.AirportFinder.AirportFinder();
                var airport = finder.FindClosestAirport(NearHeathrow, new FlightSimulatorX(string.Empty));
                Assert.Equal("EGLL", airport.ICAO);
                Assert.Equal("London Heathrow", airport.AirportName);
                Assert.Equal("United Kingdom", airport.Country);
                Assert.Equal(83, airport.Altitude.TotalFeet);
                Assert.Equal(new Version(1, 2), finder.AirportDBVersion);
                Assert.Equal(new DateTime(2020, 6, 1), finder.AirportDBDateTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FindClosestAirport_KeepsToTheSimulatorsEdition()
        {
            var finder = new DORLERO.FlightSimulator.AirportFinder.AirportFinder();
            // Each call passes true to force a fresh search, so each simulator gets its own answer
            // rather than the one cached by the call before.
            Assert.Equal("EGLL", finder.FindClosestAirport(NearLondonCity, new FlightSimulatorX(string.Empty), true).ICAO);
            Assert.Equal("EGLL", finder.FindClosestAirport(NearLondonCity, new Prepar3Dv1(string.Empty), true).ICAO);
            Assert.Equal("EGLC", finder.FindClosestAirport(NearLondonCity, new Prepar3Dv2(string.Empty), true).ICAO);
            Assert.Equal("EGLC", finder.FindClosestAirport(NearLondonCity, new Prepar3Dv5(string.Empty), true).ICAO);
            Assert.Equal("EGLL", finder.FindClosestAirport(NearLondonCity, UnknownFlightSimulator.Instance, true).ICAO);
        }

        [Fact]
        public void FindClosestAirport_CachesItsAnswerUnlessForced()
        {
            var finder = new DORLERO.FlightSimulator.AirportFinder.AirportFinder();
            var sim = new FlightSimulatorX(string.Empty);
            var nearKennedy = new GeoPosition(40.64, -73.77);
            Assert.Equal("EGLL", finder.FindClosestAirport(NearHeathrow, sim).ICAO);
            // Still EGLL although the position is now near New York: without the third argument
            // the previous answer is returned unchanged.
            Assert.Equal("EGLL", finder.FindClosestAirport(nearKennedy, sim).ICAO);
            Assert.Equal("KJFK", finder.FindClosestAirport(nearKennedy, sim, true).ICAO);
        }
    }
}
