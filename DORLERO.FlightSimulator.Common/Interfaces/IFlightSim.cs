/*
 * Describes one supported simulator: its path, names, version strings, overspeed time limit and
 * SimConfig, plus CheckFSUIPCVersion for testing a given FSUIPC version.
 */
using System;

namespace DORLERO.FlightSimulator.Common.Interfaces
{
  using Configuration;

  public interface IFlightSim
  {
    string FlightSimulatorPath { get; }
    string FSEXEVersion { get; }
    string FSUIPCVersionNeeded { get; }
    string Name { get; }
    int OverspeedTimeLimit { get; }
    string ShortName { get; }
    SimConfig SimulatorConfig { get; }
    
    bool CheckFSUIPCVersion(Version fsuipc);
  }
}
