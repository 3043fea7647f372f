/*
 * Drives one monitor end to end against the simulator memory file. The constructor writes the
 * starting position, builds the monitor with the real airport finder and the text and image
 * builders, and captures its data and validation events. Each helper then changes the file and
 * blocks in WaitFor until the monitor's next data shows the change, so a test's next assertion
 * already sees its action. Start must come before the other helpers: until the first event Data is
 * null, and every wait just times out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Units;
using EW.Duenna;
using EW.Duenna.Builders;
using EW.Duenna.Map;

namespace Duenna.Tests.Monitor
{
    /// <summary>
    /// A Monitor configured as Startup configures it, on the FSUIPC stand-in and the real airport
    /// finder, with the aircraft parked at Heathrow.
    /// </summary>
    internal sealed class MonitorHarness : IDisposable
    {
        public static readonly GeoPosition Heathrow = new GeoPosition(51.4775, -0.461389);
        public static readonly GeoPosition Gatwick = new GeoPosition(51.148056, -0.190278);

        public SimulatorFile Sim { get; } = new SimulatorFile();
        public FSUIPCConnector Connector { get; } = new FSUIPCConnector();
        public EW.Duenna.Monitor Monitor { get; }
        /// <summary>
        /// Replaced whole by each DataReceived event on the monitor's thread; it stays null until
        /// the first one arrives.
        /// </summary>
        public MonitorData Data { get; private set; }
        /// <summary>
        /// Filled from the monitor's thread, hence the lock around Add.
        /// </summary>
        public List<ValidationEventArgs> Validations { get; } = new List<ValidationEventArgs>();
        /// <summary>
        /// Must match the clock SimulatorFile writes at start (hour 12, minute 0, second 0), or the
        /// exact comparison in AdvanceSimTime never succeeds.
        /// </summary>
        private DateTime simTime = new DateTime(2026, 4, 10, 12, 0, 0);

        public MonitorHarness()
        {
            Services.EnsureStarted();
            // Written before the monitor exists, so its very first reading already places the
            // aircraft at Heathrow, which Start waits for.
            Sim.SetPosition(Heathrow.Lat.DecimalDegrees, Heathrow.Long.DecimalDegrees);
            Monitor = new EW.Duenna.Monitor(new MonitorConfiguration
            {
                FlightSim = Connector,
                AirportFinder = new DORLERO.FlightSimulator.AirportFinder.AirportFinder(),
                ApplicationVersion = new Version(1, 2, 3, 4),
                TextBuilder = TextBuilder.CreateBuilder(),
                ImageBuilder = ImageBuilder.CreateBuilder(MapBoxBuilder.CreateBuilder("test-token"), (Image)null)
            });
            Monitor.DataReceived += (s, e) => Data = e.Data;
            Monitor.ValidationReceived += (s, e) => { lock (Validations) Validations.Add(e); };
        }

        public void Start()
        {
            Monitor.Start();
            // Start returns only once the closest airport is EGLL, so every test begins with real
            // data in place.
            WaitFor(d => d.ClosestAirport.ICAO == "EGLL", "the monitor's first data");
        }

        public void WaitFor(Func<MonitorData, bool> condition, string what) =>
            SimulatorFile.WaitFor(() => Data != null && condition(Data), what);

        /// <summary>
        /// Moves the aircraft and waits until the monitor has seen it there.
        /// </summary>
        public void MoveTo(GeoPosition position)
        {
            Sim.SetPosition(position.Lat.DecimalDegrees, position.Long.DecimalDegrees);
            // One metre allows for the rounding in the fixed-point position encoding.
            WaitFor(d => d.Position.DistanceTo(position).TotalMetres < 1, "the aircraft at " + position);
        }

        /// <summary>
        /// Flies in steps of under a nautical mile, at 300 kts and 3,000 ft.
        /// </summary>
        public void Fly(GeoPosition from, GeoPosition to)
        {
            Sim.SetSpeed(300);
            Sim.SetAltitude(3000, false);
            // Heathrow to Gatwick is about 22 nm, so 22 / 0.8 = 27.5 rounds up to 28 steps of
            // roughly 0.79 nm each.
            int steps = (int)Math.Ceiling(from.DistanceTo(to).TotalNauticalMiles / 0.8);
            // Starting at 1 skips the start point and ends exactly on the destination. Each step
            // waits for the monitor before the next, so no move is missed.
            for (int i = 1; i <= steps; i++)
                MoveTo(new GeoPosition(from.Lat.DecimalDegrees + (to.Lat.DecimalDegrees - from.Lat.DecimalDegrees) * i / steps,
                    from.Long.DecimalDegrees + (to.Long.DecimalDegrees - from.Long.DecimalDegrees) * i / steps));
        }

        public void Land()
        {
            Sim.SetSpeed(0);
            // Setting the on-ground flag with zero speed lets the ground-speed wait below stand
            // for the landing.
            Sim.SetAltitude(200, true);
            WaitFor(d => d.GroundSpeed.TotalKnots < 1, "the landing");
        }

        /// <summary>
        /// Moves the simulator's clock on.
        /// </summary>
        public void AdvanceSimTime(TimeSpan time)
        {
            // Only second, hour and minute are written, so an advance must stay within the same
            // day for the exact comparison below to match.
            simTime += time;
            Sim.Write(0x023A, (byte)simTime.Second);
            Sim.Write(0x023B, new[] { (byte)simTime.Hour, (byte)simTime.Minute });
            WaitFor(d => d.FlightSimDateTime == simTime, "the simulator's clock");
        }

        public void Dispose()
        {
            // The monitor is stopped before the simulator folder is deleted, so it does not keep
            // polling a vanishing file.
            Monitor.Stop();
            Sim.Dispose();
        }
    }
}
