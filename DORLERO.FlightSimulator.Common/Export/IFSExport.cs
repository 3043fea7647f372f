/*
 * Exporter contract: LogData receives each FSData sample and SaveLog saves the collected log.
 */
namespace DORLERO.FlightSimulator.Common.Export
{
  using Data;
  public interface IFSExport
  {
    void LogData(FSData data);
    void SaveLog();
  }
}
