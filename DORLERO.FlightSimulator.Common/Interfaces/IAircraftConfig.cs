/*
 * Read-only view of an aircraft's air file and config: names, sizes, UTC write times, the air file
 * hash, selected settings and error state. UpdateConfig re-reads the config file; in
 * AircraftConfig, force bypasses its 300-second throttle.
 */
using System;
using System.Collections.Generic;

namespace DORLERO.FlightSimulator.Common.Interfaces
{
  public interface IAircraftConfig
  {
    string ConfigFileName { get; }
    DateTime ConfigFileLastWriteTimeUtc { get; }
    long ConfigFileLength { get; }
    string ConfigFileContents { get; }
    string AirFileHash { get; }
    string AirFileName { get; }
    DateTime AirFileLastWriteTimeUtc { get; }
    long AirFileLength { get; }
    IReadOnlyDictionary<string, string> Configurations { get; }
    bool IsError { get; }
    bool IsValid { get; }
    string Message { get; }
     
    void UpdateConfig(bool force = false);
  }

}
