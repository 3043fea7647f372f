/*
 * Describes each supported simulator and chooses one from what FSUIPC reports.
 * FlightSimFactory.GetFlightSim maps the simulator code and the Prepar3D version to a subclass.
 * Each subclass only passes its names, its exe, its minimum FSUIPC version and its cfg path to the
 * FlightSim constructor. Monitor then reads Name, SimulatorConfig and OverspeedTimeLimit from the
 * chosen object on every tick. UnknownFlightSimulator is returned when nothing matches.
 */
using System;
using System.Diagnostics;
using System.IO;
using DORLERO.FlightSimulator.Common.Configuration;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Data
{
  /// <summary>
  /// What the simulators share: the folder FSUIPC reports, the exe whose version is shown, the
  /// FSUIPC version needed (same major, at least that version) and the simulator's own cfg.
  /// </summary>
  public abstract class FlightSim : IFlightSim
  {
    private readonly string exeName;
    /// <summary>
    /// The minimum FSUIPC version that CheckFSUIPCVersion compares against; FSUIPCVersionNeeded
    /// holds the minimum as display text.
    /// </summary>
    private readonly Version fsuipcNeeded;

    protected FlightSim(string flightSimulatorPath, string name, string shortName, string exeName, Version fsuipcNeeded, string fsuipcVersionNeeded, SimConfig config)
    {
      FlightSimulatorPath = flightSimulatorPath;
      Name = name;
      ShortName = shortName;
      this.exeName = exeName;
      this.fsuipcNeeded = fsuipcNeeded;
      FSUIPCVersionNeeded = fsuipcVersionNeeded;
      SimulatorConfig = config;
    }

    public string FlightSimulatorPath { get; }
    public string FSUIPCVersionNeeded { get; }
    public string Name { get; }
    public string ShortName { get; }
    public SimConfig SimulatorConfig { get; }

    /// <summary>
    /// Seconds of continuous overspeed allowed.
    /// </summary>
    public int OverspeedTimeLimit => 20;

    /// <summary>
    /// Empty when there is no exe name (as for the unknown simulator), when the exe is not found
    /// under FlightSimulatorPath, or when the file has no version; otherwise it is the exe's
    /// FileVersion string.
    /// </summary>
    public string FSEXEVersion
    {
      get
      {
        // The ?? guards let Path.Combine run even when the path or the exe name is null, since
        // Path.Combine throws on null arguments.
        var exe = Path.Combine(FlightSimulatorPath ?? string.Empty, exeName ?? string.Empty);
        return exeName != null && File.Exists(exe) ? FileVersionInfo.GetVersionInfo(exe).FileVersion ?? string.Empty : string.Empty;
      }
    }

    /// <summary>
    /// The major version must match and the version must not be lower. With FSX needing 4.950.0,
    /// FSUIPC 4.974.0 passes, 4.940.0 fails on the minor number, and 5.1.0 fails on the major
    /// number even though it is higher.
    /// </summary>
    public virtual bool CheckFSUIPCVersion(Version fsuipc) => fsuipc.Major == fsuipcNeeded.Major && fsuipc >= fsuipcNeeded;

    /// <summary>
    /// The simulator's cfg, under the user's application data folder.
    /// </summary>
    protected static string AppData(params string[] path) =>
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(path));
  }

  public class FlightSimulator9 : FlightSim
  {
    /// <summary>
    /// The cfg path is built by AppData, here ending in Microsoft\FS9\FS9.CFG under the user's
    /// application data folder.
    /// </summary>
    public FlightSimulator9(string path) : base(path, "Microsoft Flight Simulator 2004", "FS2004", "fs9.exe", new Version(3, 999, 26), "3.999z",
      new FS9Config(AppData("Microsoft", "FS9", "FS9.CFG"))) { }
  }

  public class FlightSimulatorX : FlightSim
  {
    public FlightSimulatorX(string path) : base(path, "Microsoft Flight Simulator X", "FSX", "fsx.exe", new Version(4, 950, 0), "4.950",
      new FSXConfig(AppData("Microsoft", "FSX", "fsx.CFG"))) { }
  }

  public class FlightSimulatorX_SE : FlightSim
  {
    public FlightSimulatorX_SE(string path) : base(path, "Microsoft Flight Simulator X : Steam Edition", "FSX-SE", "fsx.exe", new Version(4, 950, 0), "4.950",
      new FSXConfig(AppData("Microsoft", "FSX-SE", "fsx_se.CFG"))) { }
  }

  public class Prepar3Dv1 : FlightSim
  {
    public Prepar3Dv1(string path) : base(path, "Lockheed Martin Prepar3D v1", "P3Dv1", "Prepar3D.exe", new Version(4, 950, 0), "4.950",
      new P3DConfig(AppData("Lockheed Martin", "Prepar3D", "Prepar3D.cfg"))) { }
  }

  public class Prepar3Dv2 : FlightSim
  {
    public Prepar3Dv2(string path) : base(path, "Lockheed Martin Prepar3D v2", "P3Dv2", "Prepar3D.exe", new Version(4, 950, 0), "4.950",
      new P3DConfig(AppData("Lockheed Martin", "Prepar3D v2", "Prepar3D.cfg"))) { }
  }

  public class Prepar3Dv3 : FlightSim
  {
    public Prepar3Dv3(string path) : base(path, "Lockheed Martin Prepar3D v3", "P3Dv3", "Prepar3D.exe", new Version(4, 950, 0), "4.950",
      new P3DConfig(AppData("Lockheed Martin", "Prepar3D v3", "Prepar3D.cfg"))) { }
  }

  public class Prepar3Dv4 : FlightSim
  {
    /// <summary>
    /// Prepar3D v4 needs FSUIPC 5 and v5 needs FSUIPC 6, while FSX and the earlier Prepar3D
    /// versions share the FSUIPC 4 minimum.
    /// </summary>
    public Prepar3Dv4(string path) : base(path, "Lockheed Martin Prepar3D v4", "P3Dv4", "Prepar3D.exe", new Version(5, 100, 0), "5.1",
      new P3DConfig(AppData("Lockheed Martin", "Prepar3D v4", "Prepar3D.cfg"))) { }
  }

  public class Prepar3Dv5 : FlightSim
  {
    public Prepar3Dv5(string path) : base(path, "Lockheed Martin Prepar3D v5", "P3Dv5", "Prepar3D.exe", new Version(6, 0, 0), "6.0",
      new P3DConfig(AppData("Lockheed Martin", "Prepar3D v5", "Prepar3D.cfg"))) { }
  }

  /// <summary>
  /// Any simulator the factory does not know: no cfg and no FSUIPC version is accepted.
  /// </summary>
  public sealed class UnknownFlightSimulator : FlightSim
  {
    /// <summary>
    /// One shared instance, built on first use.
    /// </summary>
    private static readonly Lazy<UnknownFlightSimulator> instance = new Lazy<UnknownFlightSimulator>(() => new UnknownFlightSimulator());
    public static UnknownFlightSimulator Instance => instance.Value;

    /// <summary>
    /// A null exe name makes FSEXEVersion empty, and NullConfig.NullInstance serves as its settings
    /// object.
    /// </summary>
    private UnknownFlightSimulator() : base(string.Empty, "Unknown Flight Simulator", "UNKNOWN", null, new Version(0, 0), string.Empty, NullConfig.NullInstance) { }

    /// <summary>
    /// Rejects every FSUIPC version, whatever minimum the constructor was given.
    /// </summary>
    public override bool CheckFSUIPCVersion(Version fsuipc) => false;
  }

  /// <summary>
  /// Identifies the simulator from FSUIPC's offsets 0x3308 (simulator), 0x3124 (Prepar3D major
  /// and minor as major×10+minor) and 0x3E00 (its folder).
  /// </summary>
  public class FlightSimFactory
  {
    /// <summary>
    /// simVersion picks the family: 7 is FS2004, 8 is FSX, 13 is FSX Steam Edition, and 10 and 12
    /// are Prepar3D. For Prepar3D the major version is simSpecific / 10 by integer division, so 45
    /// gives 4 and, under code 12, Prepar3D v4. A major version that does not belong to its code,
    /// such as 4 under 10, breaks out of the switch and returns UnknownFlightSimulator.
    /// </summary>
    public IFlightSim GetFlightSim(ushort simVersion, byte simSpecific, string fsPath)
    {
      switch (simVersion)
      {
        case 7:
          return new FlightSimulator9(fsPath);
        case 8:
          return new FlightSimulatorX(fsPath);
        case 13:
          return new FlightSimulatorX_SE(fsPath);
        case 10:
          switch (simSpecific / 10)
          {
            case 1: return new Prepar3Dv1(fsPath);
            case 2: return new Prepar3Dv2(fsPath);
            case 3: return new Prepar3Dv3(fsPath);
          }
          break;
        case 12:
          switch (simSpecific / 10)
          {
            case 4: return new Prepar3Dv4(fsPath);
            case 5: return new Prepar3Dv5(fsPath);
          }
          break;
      }
      return UnknownFlightSimulator.Instance;
    }
  }
}
