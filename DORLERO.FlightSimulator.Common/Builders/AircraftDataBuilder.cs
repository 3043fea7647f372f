/*
 * Builds an AircraftData snapshot through a fixed chain of steps. Initialize returns the builder
 * typed as IExpectAircraftConfig. Each Add method then returns the same builder typed as the next
 * interface, so callers must go AddConfig, AddAircraft, AddPosition, AddSpeeds, AddOrientation,
 * AddEngines, AddWeights and AddAutopilot before Build becomes reachable. Every step writes into
 * the one AircraftData created in the private constructor.
 */
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Builders
{
  using Interface;
  class AircraftDataBuilder : IExpectAircraftConfig, IExpectAircraftData, IExpectAircraftPosition, IExpectAircraftSpeeds, IExpectAircraftOrientation, IExpectAircraftEngines, IExpectAircraftWeights, IExpectAircraftAutopilot, IAircraftDataBuilder
  {
    /// <summary>
    /// The single target that every step writes into, created once per builder instance.
    /// </summary>
    private AircraftData aircraft;

    /// <summary>
    /// Private, so the only way in is Initialize, which exposes only the first step interface
    /// rather than the class.
    /// </summary>
    private AircraftDataBuilder()
    {
      aircraft = new AircraftData();
    }
    public static IExpectAircraftConfig Initialize()
    {
      return new AircraftDataBuilder();
    }

    public IExpectAircraftPosition AddAircraft(string name, string airfile, ushort airfilecount, bool onground, bool stall, bool overspeed)
    {
      aircraft.Name = name;
      aircraft.AirFileName = airfile;
      aircraft.AirFileChangedCount = airfilecount;
      aircraft.OnGround = onground;
      aircraft.IsStall = stall;
      aircraft.IsOverspeed = overspeed;
      return this;
    }

    public IAircraftDataBuilder AddAutopilot(bool hasAP, bool apMaster, bool atMaster)
    {
      aircraft.HasAutopilot = hasAP;
      aircraft.AutopilotMaster = apMaster;
      aircraft.AutoThrottleMaster = atMaster;
      return this;
    }

    public IExpectAircraftData AddConfig(IAircraftConfig aircraftConfig)
    {
      aircraft.AircraftConfig = aircraftConfig;
      return this;
    }

    public IExpectAircraftWeights AddEngines(short engineCount, EngineType type, bool boostActive, double boostDuration)
    {
      aircraft.EngineCount = engineCount;
      aircraft.EngineType = type;
      aircraft.BoostActive = boostActive;
      aircraft.BoostDuration = boostDuration;
      return this;
    }

    public IExpectAircraftEngines AddOrientation(double hdg, double magvar, double pitch, double bank, double gforce)
    {
      aircraft.Heading = hdg;
      aircraft.MagneticVariation = magvar;
      aircraft.Pitch = pitch;
      aircraft.Bank = bank;
      aircraft.GForce = gforce;
      return this;
    }

    public IExpectAircraftSpeeds AddPosition(Latitude latitude, Longitude longitude, Altitude groundAlt, Altitude trueAlt, Altitude pressureAlt)
    {
      // Latitude and longitude are combined into one GeoPosition, while the three altitudes are
      // stored as separate properties.
      aircraft.Position = new GeoPosition(latitude, longitude);
      aircraft.GroundAltitude = groundAlt;
      aircraft.PressureAltitude = pressureAlt;
      aircraft.TrueAltitude = trueAlt;
      return this;
    }

    public IExpectAircraftOrientation AddSpeeds(Velocity gs, Velocity tas, Velocity ias, Velocity barber, Velocity vs, Velocity mach)
    {
      aircraft.GroundSpeed = gs;
      aircraft.TrueAirspeed = tas;
      aircraft.IndicatedAirspeed = ias;
      aircraft.BarberPoleAirspeed = barber;
      aircraft.VerticalSpeed = vs;
      aircraft.Mach = mach;
      return this;
    }

    /// <summary>
    /// Parameters arrive as fuel, total, fuel flow, and it is the second argument (total) that
    /// becomes Weight.
    /// </summary>
    public IExpectAircraftAutopilot AddWeights(Mass fuel, Mass total, Mass fuelflow)
    {
      aircraft.Weight = total;
      aircraft.FuelWeight = fuel;
      aircraft.FuelFlow = fuelflow;
      return this;
    }
    /// <summary>
    /// Returns the object filled by the earlier steps; nothing is validated or defaulted here.
    /// </summary>
    public AircraftData Build()
    {
      return aircraft;
    }
  }
}
