/*
 * Fills a SimulatorData through four ordered steps: simulator version; FSUIPC and client DLL
 * versions; date/time with time of day and season; then pause, slew, ready and crash state,
 * simulation rate and airport name display count. Initialize returns the builder as
 * IExpectSimulatorVersion. Every step writes into the single SimulatorData created in the private
 * constructor and returns the builder as the next interface.
 */
using System;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Builders
{
  using Interface;
  class SimulatorDataBuilder : IExpectSimulatorVersion, IExpectFSUIPCVersion, IExpectSimulatorTimeData, IExpectSimulatorData, ISimulatorDataBuilder
  {
    private SimulatorData simulator;
    private SimulatorDataBuilder()
    {
      simulator = new SimulatorData();
    }
    public static IExpectSimulatorVersion Initialize()
    {
      return new SimulatorDataBuilder();
    }

    public IExpectFSUIPCVersion AddSimulatorVersion(IFlightSim version)
    {
      simulator.SimulatorVersion = version;
      return this;
    }

    /// <summary>
    /// Stores both the parsed Version and the human-readable string exactly as given; neither is
    /// derived from the other here.
    /// </summary>
    public IExpectSimulatorTimeData AddFSUIPCVersion(Version fsuipcVersion, string fsuipcVersionString, Version dLLVersion, bool isConnectedToWideClient)
    {
      simulator.FSUIPCVersion = fsuipcVersion;
      simulator.FSUIPCVersionHumanReadable = fsuipcVersionString;
      simulator.FSUIPCClientDLLVersion = dLLVersion;
      simulator.IsConnectedToWideClient = isConnectedToWideClient;
      return this;
    }

    public IExpectSimulatorData AddTimeData(DateTime dtZulu, DateTime dtLocal, TimeofDay tod, Season season)
    {
      simulator.DateTimeZulu = dtZulu;
      simulator.DateTimeLocal = dtLocal;
      simulator.TOD = tod;
      simulator.Season = season;
      return this;
    }

    /// <summary>
    /// simrate and namedisplay are copied without range checks into SimulationRate and
    /// AirportNameDisplayCount.
    /// </summary>
    public ISimulatorDataBuilder AddSimulatorData(bool paused, bool slew, bool ready, bool crashed, Int16 simrate, byte namedisplay)
    {
      simulator.IsPaused = paused;
      simulator.IsSlew = slew;
      simulator.IsReady = ready;
      simulator.IsCrashed = crashed;
      simulator.SimulationRate = simrate;
      simulator.AirportNameDisplayCount = namedisplay;
      return this;
    }

    /// <summary>
    /// Returns the SimulatorData filled by the earlier steps, without validation.
    /// </summary>
    public SimulatorData Build()
    {
      return simulator;
    }
  }
}
