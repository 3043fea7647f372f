/*
 * Holds one snapshot of the simulator readings and of the current flight's baton record, including
 * departure and arrival, peak speeds and altitude, overspeed and inverted counts and times, and
 * the last error. Code outside this assembly can only read it, because every setter is internal or
 * private. Copy gives a receiver its own instance with separate Messages and FlightPath lists, so
 * entries the monitor adds later do not show up in a copy already handed out.
 */
using System;
using System.Collections.Generic;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;
using EW.Duenna.Enums;

namespace EW.Duenna
{
    /// <summary>
    /// What the monitor knows of the simulator and of the flight; each DataReceived gets a copy.
    /// </summary>
    public class MonitorData
    {
        public DuennaState State { get; internal set; }
        public FlightStatus FlightStatus { get; internal set; }
        /// <summary>
        /// Before the flight, why it is not ready; in flight, its baton errors. The first line of
        /// each message is its summary.
        /// </summary>
        public List<string> Messages { get; private set; } = new List<string>();

        public string FlightSimulator { get; internal set; }
        public string FSUIPCConnected { get; internal set; }
        public DateTime FlightSimDateTime { get; internal set; }
        public string AircraftName { get; internal set; }
        public string AircraftAirFile { get; internal set; }
        public string AircraftAirFileHash { get; internal set; }
        public short AircraftEngineCount { get; internal set; }
        public EngineType AircraftEngineType { get; internal set; }
        public GeoPosition Position { get; internal set; }
        public Altitude Altitude { get; internal set; }
        public Velocity GroundSpeed { get; internal set; }
        /// <summary>
        /// Starts as Airport.NullAirport rather than null, so it can be read before any airport has
        /// been found.
        /// </summary>
        public Airport ClosestAirport { get; internal set; } = Airport.NullAirport;

        /// <summary>
        /// Departure and arrival also start as Airport.NullAirport, not null, until they are set.
        /// </summary>
        public Airport DepartureAirport { get; internal set; } = Airport.NullAirport;
        public Airport ArrivalAirport { get; internal set; } = Airport.NullAirport;
        public DateTime BatonGrabbed { get; internal set; }
        public DateTime BatonDropped { get; internal set; }
        public TimeSpan BatonDuration { get; internal set; }
        public Distance BatonDistance { get; internal set; }
        /// <summary>
        /// The positions flown, at least a nautical mile apart.
        /// </summary>
        public List<GeoPosition> FlightPath { get; private set; } = new List<GeoPosition>();
        public Velocity MaxGroundSpeed { get; internal set; }
        public Velocity MaxIndicatedAirSpeed { get; internal set; }
        public Altitude MaxAltitude { get; internal set; }
        public Velocity MaxMach { get; internal set; }
        public int NumOverspeed { get; internal set; }
        public TimeSpan OverSpeed { get; internal set; }
        public int NumInverted { get; internal set; }
        public TimeSpan Inverted { get; internal set; }
        public bool AutopilotDisabled { get; internal set; }
        public int NumBatonErrors { get; internal set; }
        public string LastError { get; internal set; }

        /// <summary>
        /// Copy relies on the list setters being private, which lets it swap in new lists on the
        /// clone while keeping the lists read-only from outside.
        /// </summary>
        internal MonitorData Copy()
        {
            // MemberwiseClone copies each field one level deep, so right after this call the clone
            // shares both List objects with the original.
            var copy = (MonitorData)MemberwiseClone();
            // Without these two copies, a message or path point added to the live data would also
            // appear in every snapshot already handed out.
            copy.Messages = new List<string>(Messages);
            copy.FlightPath = new List<GeoPosition>(FlightPath);
            return copy;
        }
    }
}
