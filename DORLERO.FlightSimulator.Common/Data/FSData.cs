using System;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Data
{
  /// <summary>
  /// One snapshot of the simulator, as the connector reads it on each tick.
  /// </summary>
  public class FSData
  {
    public AircraftData Aircraft { get; set; }
    public SimulatorData Simulator { get; set; }
    public WeatherData Weather { get; set; }
    /// <summary>
    /// Milliseconds the connector took to gather this snapshot.
    /// </summary>
    public long WatchDog { get; set; }
    public DateTime DataDateTime { get; set; }
    public IFlightSimConnector SimConnector { get; set; }
  }
}
