/*
 * A snapshot of the user's aircraft taken on each tick, with values held in unit types such as
 * Altitude, Velocity and Mass so that each reader picks its own unit. Monitor copies the name, air
 * file, engines, position, altitude and ground speed into its own data. It also compares the air
 * file and the fuel weight with earlier snapshots and times the overspeed and bank spells.
 * FSExport writes most of the rest to CSV.
 */
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Data
{
  public class AircraftData
  {
    public IAircraftConfig AircraftConfig { get; set; }
    public string Name { get; set; }
    public string AirFileName { get; set; }
    /// <summary>
    /// Monitor compares this with its value at the take. Any difference, like a different
    /// AirFileName, is an "Aircraft changed" baton error.
    /// </summary>
    public ushort AirFileChangedCount { get; set; }
    public bool OnGround { get; set; }
    public bool IsStall { get; set; }
    public bool IsOverspeed { get; set; }
    public GeoPosition Position { get; set; }
    public Altitude GroundAltitude { get; set; }
    public Altitude TrueAltitude { get; set; }
    public Altitude PressureAltitude { get; set; }
    public Velocity GroundSpeed { get; set; }
    public Velocity TrueAirspeed { get; set; }
    public Velocity IndicatedAirspeed { get; set; }
    public Velocity BarberPoleAirspeed { get; set; }
    public Velocity VerticalSpeed { get; set; }
    public Velocity Mach { get; set; }
    public double Heading { get; set; }
    public double MagneticVariation { get; set; }
    public double Pitch { get; set; }
    public double Bank { get; set; }
    public double GForce { get; set; }
    public short EngineCount { get; set; }
    public EngineType EngineType { get; set; }
    public bool BoostActive { get; set; }
    public double BoostDuration { get; set; }
    public Mass Weight { get; set; }
    public Mass FuelWeight { get; set; }
    public Mass FuelFlow { get; set; }
    public bool HasAutopilot { get; set; }
    public bool AutopilotMaster { get; set; }
    public bool AutoThrottleMaster { get; set; }
  }
}
