using System;

namespace DORLERO.FlightSimulator.Common.Export
{
  using Data;

  /// <summary>
  /// An exporter that keeps and writes nothing, used until a real one is attached.
  /// </summary>
  public class NullExport : IFSExport
  {
    private static readonly Lazy<NullExport> instance = new Lazy<NullExport>(() => new NullExport());
    public static NullExport Instance => instance.Value;

    public void LogData(FSData data)
    {
      // Do nothing
    }

    public void SaveLog()
    {
      // Do nothing
    }
  }
}
