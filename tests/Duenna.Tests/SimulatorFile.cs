/*
 * Builds a throwaway simulator for the connector: a temporary folder with a zeroed memory file, a
 * simulator cfg with realism settings, and an aircraft folder. It fills in the offsets a parked
 * aircraft shows and points FSUIPC_SIMULATOR and XDG_CONFIG_HOME at them. Every Write and Read
 * opens the memory file afresh with shared read-write access, so the connector can read it at the
 * same time and each change is on disk when the call returns. The static WaitFor is the polling
 * loop the tests use, and Dispose clears FSUIPC_SIMULATOR and removes the folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Duenna.Tests
{
    /// <summary>
    /// Plays the simulator for the FSUIPC stand-in: a 65,536-byte memory file named by
    /// FSUIPC_SIMULATOR, with the offsets a parked FSX aircraft would show.
    /// </summary>
    internal sealed class SimulatorFile : IDisposable
    {
        /// <summary>
        /// Realism settings the monitor's pre-flight check accepts; the Start test expects no
        /// messages with this file.
        /// </summary>
        public const string ValidCfg = "[REALISM]\nCrashDetection=True\nCrashTolerance=1\nGeneral=1\nStressDamage=True\nUnlimitedFuel=False\n";

        /// <summary>
        /// A fresh GUID for each instance keeps folders from different runs apart.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "duenna_" + Guid.NewGuid().ToString("N"));
        public string MemoryFile => Path.Combine(Folder, "fsuipc.mem");
        /// <summary>
        /// FSX's own cfg, under the application data folder, which Mono takes from XDG_CONFIG_HOME.
        /// </summary>
        public string CfgFile => Path.Combine(Folder, "Microsoft", "FSX", "fsx.CFG");

        /// <summary>
        /// The defaults produce the simulator name and FSUIPC version the tests assert.
        /// </summary>
        public SimulatorFile(ushort simVersion = 8, byte simSpecific = 0, uint fsuipcVersion = 0x49740000)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Aircraft"));
            Directory.CreateDirectory(Path.GetDirectoryName(CfgFile));
            // 65,536 zero bytes cover every offset written here, the highest being 0x3E00 + 0x100.
            File.WriteAllBytes(MemoryFile, new byte[65536]);
            File.WriteAllText(CfgFile, ValidCfg);
            File.WriteAllText(Path.Combine(Folder, "Aircraft", "aircraft.cfg"), "[General]\natc_type=Cessna\natc_model=C172 ; model\n[Reference Speeds]\ncruise_speed=124\n");
            File.WriteAllText(Path.Combine(Folder, "Aircraft", "c172.air"), "air");
            Write(0x3308, simVersion);
            Write(0x3124, simSpecific);
            Write(0x3304, fsuipcVersion);
            // The folder, with a trailing separator, against which the aircraft path at 0x3C00 is
            // taken. A path into a folder without aircraft.cfg gives the configuration message in
            // the Start test.
            WriteString(0x3E00, Folder + Path.DirectorySeparatorChar, 0x100);
            WriteString(0x3D00, "Cessna Skyhawk", 0x100);
            WriteString(0x3C00, Path.Combine("Aircraft", "c172.air"), 0x100);
            Write(0x0240, (ushort)2026);
            Write(0x023E, (ushort)100);
            Write(0x0238, (byte)14);
            // Hour 12, which MonitorHarness's starting clock must agree with.
            Write(0x023B, (byte)12);
            // 256 is the normal simulation rate; the monitor reads 512 as 2x.
            Write(0x0C1A, (short)256);
            Write(0x0366, (short)1);
            Write(0x0AF4, (short)(6 * 256));
            // Fuel in two fields as 50 × 128 × 65536, half the value TopUpFuel writes.
            Write(0x0B7C, 50 * 128 * 65536);
            Write(0x0B80, 20);
            Write(0x0B94, 50 * 128 * 65536);
            Write(0x0B98, 20);
            Write(0x30C0, 2400.0);
            // These are process-wide, so only one SimulatorFile at a time can be the one the
            // connector finds, which is why the FSUIPC collection runs serially.
            Environment.SetEnvironmentVariable("FSUIPC_SIMULATOR", MemoryFile);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        /// <summary>
        /// Every numeric overload goes through BitConverter, so values land in the machine's byte
        /// order, little-endian on x86 and x64.
        /// </summary>
        public void Write(int offset, byte value) => Write(offset, new[] { value });
        public void Write(int offset, short value) => Write(offset, BitConverter.GetBytes(value));
        public void Write(int offset, ushort value) => Write(offset, BitConverter.GetBytes(value));
        public void Write(int offset, int value) => Write(offset, BitConverter.GetBytes(value));
        public void Write(int offset, uint value) => Write(offset, BitConverter.GetBytes(value));
        public void Write(int offset, long value) => Write(offset, BitConverter.GetBytes(value));
        public void Write(int offset, double value) => Write(offset, BitConverter.GetBytes(value));

        public void WriteString(int offset, string value, int length)
        {
            // The buffer is zero-padded to length; a value longer than length makes CopyTo throw.
            var bytes = new byte[length];
            Encoding.ASCII.GetBytes(value).CopyTo(bytes, 0);
            Write(offset, bytes);
        }

        public void Write(int offset, byte[] bytes)
        {
            // FileShare.ReadWrite lets this open succeed while the connector holds the file, and
            // disposing the stream flushes before the call returns.
            using (var stream = new FileStream(MemoryFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                stream.Position = offset;
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public byte[] Read(int offset, int length)
        {
            var bytes = new byte[length];
            using (var stream = new FileStream(MemoryFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = offset;
                stream.Read(bytes, 0, length);
            }
            return bytes;
        }

        public void SetPosition(double latitude, double longitude)
        {
            // Latitude is scaled so that 90° is 10,001,750 × 2^32; Heathrow's 51.4775 gives about
            // 0.572 of that.
            Write(0x0560, (long)(latitude * 10001750.0 * 65536.0 * 65536.0 / 90.0));
            // Longitude is scaled so that 360° spans 2^64; -0.461389 gives a small negative value,
            // about -0.00128 × 2^64.
            Write(0x0568, (long)(longitude * 65536.0 * 65536.0 * 65536.0 * 65536.0 / 360.0));
        }

        /// <summary>
        /// Ground speed (m/s × 65536) and indicated airspeed (kts × 128) from knots.
        /// </summary>
        public void SetSpeed(double knots)
        {
            // 300 kts is 154.33 m/s, written as about 10,114,400. Indicated airspeed is 300 × 128
            // = 38,400.
            Write(0x02B4, (int)(knots / 1.943844 * 65536));
            Write(0x02BC, (int)(knots * 128));
        }

        public void SetAltitude(double feet, bool onGround)
        {
            // Metres × 2^32, so 3,000 ft is 914.4 m × 2^32. The on-ground flag is written
            // alongside, so the altitude and the ground state always change together.
            Write(0x0570, (long)(feet * 0.3048 * 65536.0 * 65536.0));
            Write(0x0366, (short)(onGround ? 1 : 0));
        }

        /// <summary>
        /// The condition is checked before the deadline, so one that becomes true at the last poll
        /// still passes. Failure is an xUnit assertion naming what was awaited.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 60)
        {
            var limit = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < limit, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FSUIPC_SIMULATOR", null);
            // Deletion can fail while the connector still holds the file; the IOException is
            // ignored and the folder stays behind.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The FSUIPC stand-in is one connection per process, so its tests never run in parallel.
    /// </summary>
    [CollectionDefinition("FSUIPC", DisableParallelization = true)]
    public class FsuipcCollection { }
}
