/*
 * Contract for a live simulator connection. Open and Close manage it, and received data and errors
 * arrive through the two events. A logger and an exporter can be attached, and the remaining
 * methods send autopilot, date/time, message and fuel commands.
 */
using System;
using System.Runtime.CompilerServices;

namespace DORLERO.FlightSimulator.Common.Interfaces
{
  using Connector;
  using Export;

  public interface IFlightSimConnector
  {
    #region Events
    event EventHandler<SimEventArgs> SimulatorDataReceived;
    event EventHandler<SimErrorArgs> SimulatorError;

    #endregion

    #region Properties
    string CustomINILocation { get; set; }
    #endregion

    #region Methods
    void Open();
    void Close();
    void AttachLogger(ILogger logger);
    void AttachExporter(IFSExport export);
    void SetAutopilot(bool value);
    void SetDateTime(DateTime value);
    void DisplayMessage(string message, short duration);
    void FillFuel();
    #endregion
    
  }
}
