/*
 * What the connector reads about the simulator itself on each tick. Monitor shows the simulator's
 * name, FSUIPCVersionHumanReadable and DateTimeZulu, and fails its baton checks on IsSlew,
 * IsCrashed, IsPaused and any SimulationRate other than 1.
 */
using System;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Data
{
  public class SimulatorData
  {
    public IFlightSim SimulatorVersion { get; set; }
    public Version FSUIPCVersion { get; set; }
    public string FSUIPCVersionHumanReadable { get; set; }
    public Version FSUIPCClientDLLVersion { get; set; }
    public bool IsConnectedToWideClient { get; set; }
    public DateTime DateTimeZulu { get; set; }
    public DateTime DateTimeLocal { get; set; }
    public TimeofDay TOD { get; set; }
    public Season Season { get; set; }
    public bool IsPaused { get; set; }
    public bool IsSlew { get; set; }
    public bool IsReady { get; set; }
    public bool IsCrashed { get; set; }
    public short SimulationRate { get; set; }
    public byte AirportNameDisplayCount { get; set; }
  }
}
