/*
 * Collects snapshots through LogData and writes them out as CSV on SaveLog. Both methods share one
 * list under a lock. SaveLog takes the filled list and leaves an empty one in its place, so
 * logging continues while the file is written and no snapshot is written twice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DORLERO.FlightSimulator.Common.Export
{
  using Data;

  /// <summary>
  /// Keeps every snapshot in memory; SaveLog writes them to one CSV file in the folder and starts
  /// a new list.
  /// </summary>
  public class FSExport : IFSExport
  {
    /// <summary>
    /// The columns follow the order in which ToCsv builds its values array, so adding a column
    /// means changing both.
    /// </summary>
    private const string HEADER = "DataDateTime,SimDateTimeZulu,Latitude,Longitude,TrueAltitudeFt,GroundAltitudeFt,PressureAltitudeFt," +
      "GroundSpeedKts,TrueAirspeedKts,IndicatedAirspeedKts,VerticalSpeedFpm,Mach,Heading,Pitch,Bank,GForce," +
      "OnGround,Paused,Slew,SimulationRate,FuelWeightKgs,WeightKgs,FuelFlowLbs,WindSpeedKts,WindDirection," +
      "OATCentigrade,PressureHpa,Aircraft";

    private readonly string folder;
    private List<FSData> snapshots = new List<FSData>();
    private readonly object lockList = new object();

    public FSExport(string folder)
    {
      this.folder = folder;
    }

    public void LogData(FSData data)
    {
      lock (lockList)
        snapshots.Add(data);
    }

    public void SaveLog()
    {
      List<FSData> saved;
      lock (lockList)
      {
        saved = snapshots;
        snapshots = new List<FSData>();
      }
      // If nothing has been logged since the last save, no file is written, not even a header.
      if (saved.Count == 0)
        return;

      Directory.CreateDirectory(folder);
      var lines = new[] { HEADER }.Concat(saved.Select(ToCsv));
      // One file per save, named fsexport_ followed by the UTC year, month, day, hour, minute and
      // second.
      File.WriteAllLines(Path.Combine(folder, $"fsexport_{DateTime.UtcNow:yyyyMMddHHmmss}.csv"), lines);
    }

    private static string ToCsv(FSData d)
    {
      var a = d.Aircraft;
      var s = d.Simulator;
      var w = d.Weather;
      object[] values =
      {
        d.DataDateTime.ToLongString(), s.DateTimeZulu.ToLongString(), a.Position.Lat.DecimalDegrees, a.Position.Long.DecimalDegrees,
        a.TrueAltitude.TotalFeet, a.GroundAltitude.TotalFeet, a.PressureAltitude.TotalFeet,
        a.GroundSpeed.TotalKnots, a.TrueAirspeed.TotalKnots, a.IndicatedAirspeed.TotalKnots, a.VerticalSpeed.TotalFPM, a.Mach.TotalMACH,
        a.Heading, a.Pitch, a.Bank, a.GForce, a.OnGround, s.IsPaused, s.IsSlew, s.SimulationRate,
        a.FuelWeight.TotalKilograms, a.Weight.TotalKilograms, a.FuelFlow.TotalPounds, w.WindSpeed.TotalKnots, w.WindDirection,
        w.OAT.Centigrade, w.CurrentPressure.TotalHectopascals, "\"" + a.Name?.Replace("\"", "\"\"") + "\""
      };
      // Invariant culture keeps '.' as the decimal mark, so numbers don't split into extra
      // columns. The aircraft name is quoted with inner quotes doubled, so Cessna "172" becomes
      // "Cessna ""172""", and a null name gives an empty quoted field.
      return string.Join(",", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
    }
  }
}
