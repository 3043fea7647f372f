/*
 * Step interfaces for the aircraft builder. Each declares one Add method whose return type is the
 * next interface, chaining config, aircraft identity, position, speeds, orientation, engines,
 * weights and autopilot before IAircraftDataBuilder exposes Build. A caller holding one of these
 * types can only call the next step, so a step cannot be skipped or repeated without a cast.
 */
using System;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Builders.Interface
{
  interface IExpectAircraftConfig
  {
    IExpectAircraftData AddConfig(IAircraftConfig aircraftConfig);
  }

  interface IExpectAircraftData
  {
    IExpectAircraftPosition AddAircraft(string name, string airfile, ushort airfilecount, bool onground, bool stall, bool overspeed);
  }
  interface IExpectAircraftPosition
  {
    IExpectAircraftSpeeds AddPosition(Latitude latitude, Longitude longitude, Altitude groundAlt, Altitude trueAlt, Altitude pressureAlt);
  }
  interface IExpectAircraftSpeeds
  {
    IExpectAircraftOrientation AddSpeeds(Velocity gs, Velocity tas, Velocity ias, Velocity barber, Velocity vs, Velocity mach);
  }
  interface IExpectAircraftOrientation
  {
    IExpectAircraftEngines AddOrientation(double hdg, double magvar, double pitch, double bank, double gforce);
  }
  interface IExpectAircraftEngines
  {
    IExpectAircraftWeights AddEngines(Int16 engineCount, EngineType type, bool boostActive, double boostDuration);
  }
  interface IExpectAircraftWeights
  {
    IExpectAircraftAutopilot AddWeights(Mass fuel, Mass total, Mass fuelflow);
  }
  interface IExpectAircraftAutopilot
  {
    IAircraftDataBuilder AddAutopilot(bool hasAP, bool apMaster, bool atMaster);
  }
  /// <summary>
  /// Reached only through AddAutopilot; the only interface here that offers Build.
  /// </summary>
  interface IAircraftDataBuilder
  {
    AircraftData Build();
  }
}
