/*
 * Tests the FSUIPC connector against SimulatorFile, a memory file that the tests fill at numbered
 * offsets and read back with Read. Open starts polling, and each poll raises SimulatorDataReceived
 * with an FSData; the tests wait for that with WaitFor. The setters write into the same memory.
 * Close stops polling and, when an exporter is attached, writes one CSV of what was polled. The
 * failure cases show Open throwing FlightSimulatorException for a missing memory file, an unknown
 * simulator, an old FSUIPC version or a missing INI file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Export;
using Xunit;

namespace Duenna.Tests.Common
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so sharing the FSUIPC collection with
    /// ConfigTests keeps two tests from setting the process environment at once.
    /// </summary>
    [Collection("FSUIPC")]
    public class ConnectorTests
    {
        private static FSUIPCConnector Open(SimulatorFile sim, Action<FSData> received = null)
        {
            var connector = new FSUIPCConnector();
            if (received != null)
                connector.SimulatorDataReceived += (s, e) => received(e.Data);
            connector.Open();
            return connector;
        }

        [Fact]
        public void Open_IdentifiesTheSimulatorAndDeliversItsData()
        {
            using (var sim = new SimulatorFile())
            {
                sim.SetPosition(51.4775, -0.461389);
                sim.SetSpeed(120);
                sim.SetAltitude(3000, false);
                // Heading is stored as a fraction of 2^32: 90 / 360 * 65536 * 65536 =
                // 1,073,741,824, which the connector reads back as 90 degrees.
                sim.Write(0x0580, (uint)(90.0 / 360 * 65536.0 * 65536.0));
                sim.Write(0x0E8C, (short)(15 * 256));
                sim.Write(0x0EC6, (ushort)(1013 * 16));
                FSData data = null;
                using (var connector = Open(sim, d => data = d))
                {
                    SimulatorFile.WaitFor(() => data != null, "data");
                    Assert.IsType<FlightSimulatorX>(data.Simulator.SimulatorVersion);
                    Assert.Equal("4.974", data.Simulator.FSUIPCVersionHumanReadable);
                    Assert.Equal(51.4775, data.Aircraft.Position.Lat.DecimalDegrees, 4);
                    Assert.Equal(-0.461389, data.Aircraft.Position.Long.DecimalDegrees, 4);
                    Assert.Equal(120, data.Aircraft.GroundSpeed.TotalKnots, 0);
                    Assert.Equal(120, data.Aircraft.IndicatedAirspeed.TotalKnots, 1);
                    Assert.Equal(3000, data.Aircraft.TrueAltitude.TotalFeet, 0);
                    Assert.Equal(90, data.Aircraft.Heading, 1);
                    Assert.False(data.Aircraft.OnGround);
                    Assert.Equal(1, data.Simulator.SimulationRate);
                    Assert.Equal(15, data.Weather.OAT.Centigrade, 1);
                    Assert.Equal(1013, data.Weather.CurrentPressure.TotalHectopascals, 1);
                    // two 20 gallon tanks at 50% of fuel weighing 6 lbs a gallon
                    Assert.Equal(120 * 0.453592, data.Aircraft.FuelWeight.TotalKilograms, 1);
                    Assert.Equal(2400 * 0.453592, data.Aircraft.Weight.TotalKilograms, 1);
                    Assert.Equal(new DateTime(2026, 4, 10, 12, 0, 0), data.Simulator.DateTimeZulu);
                    // Local hour 14 against 12:00 Zulu shows a two-hour offset between the two
                    // clocks.
                    Assert.Equal(14, data.Simulator.DateTimeLocal.Hour);
                    Assert.Equal("Cessna Skyhawk", data.Aircraft.Name);
                    Assert.Equal("Cessna", data.Aircraft.AircraftConfig.Configurations["Type Name"]);
                }
            }
        }

        [Fact]
        public void Open_IsRefusedWhenTheSimulatorCannotBeUsed()
        {
            // The variable names the memory file the connector opens; pointing it at a file that
            // does not exist makes Open fail with CONNECTION_ERROR.
            Environment.SetEnvironmentVariable("FSUIPC_SIMULATOR", Path.Combine(Path.GetTempPath(), "no-simulator.mem"));
            var ex = Assert.Throws<FlightSimulatorException>(() => new FSUIPCConnector().Open());
            Assert.Equal(FlightSimulatorError.CONNECTION_ERROR, ex.Error);

            using (var sim = new SimulatorFile(simVersion: 9))
                Assert.Contains("Unknown Flight Simulator. Offset 3308 = 9,", Assert.Throws<FlightSimulatorException>(() => Open(sim)).Message);

            // 0x49000000 is reported as 4.900, its hex digits printed as they stand, just as the
            // default version shows as 4.974.
            using (var sim = new SimulatorFile(fsuipcVersion: 0x49000000))
                Assert.Contains("Incompatible FSUIPC Version. Version Found = 4.900", Assert.Throws<FlightSimulatorException>(() => Open(sim)).Message);

            using (var sim = new SimulatorFile())
            {
                File.Delete(sim.CfgFile);
                Assert.Contains("Unable to read FS INI File", Assert.Throws<FlightSimulatorException>(() => Open(sim)).Message);
            }
        }

        [Fact]
        public void Commands_ChangeTheSimulatorMemory()
        {
            using (var sim = new SimulatorFile())
            using (var connector = Open(sim))
            {
                connector.SetAutopilot(true);
                Assert.Equal(1u, BitConverter.ToUInt32(sim.Read(0x07BC, 4), 0));
                Assert.Equal(1u, BitConverter.ToUInt32(sim.Read(0x07DC, 4), 0));

                connector.SetDateTime(new DateTime(2026, 12, 13, 9, 30, 15));
                // For 09:30:15 the bytes read 11, 30, 15, then 9, 30: the first hour is two hours
                // ahead, matching the offset above. December 13 is day 347: 334 days to the end of
                // November, plus 13.
                Assert.Equal(new byte[] { 11, 30, 15, 9, 30 }, sim.Read(0x0238, 5));
                Assert.Equal(347, BitConverter.ToUInt16(sim.Read(0x023E, 2), 0));

                connector.DisplayMessage("Autopilot disabled", 5);
                Assert.Equal("Autopilot disabled", Encoding.ASCII.GetString(sim.Read(0x3380, 18)));
                Assert.Equal(5, BitConverter.ToInt16(sim.Read(0x32FA, 2), 0));

                connector.FillFuel();
                // Both tanks get 100 * 128 * 65536 = 838,860,800, and the value at 0x0B74 is set
                // to 0.
                Assert.Equal(100 * 128 * 65536, BitConverter.ToInt32(sim.Read(0x0B7C, 4), 0));
                Assert.Equal(100 * 128 * 65536, BitConverter.ToInt32(sim.Read(0x0B94, 4), 0));
                Assert.Equal(0, BitConverter.ToInt32(sim.Read(0x0B74, 4), 0));
            }
        }

        [Fact]
        public void CloseThenOpen_ResumesPolling()
        {
            using (var sim = new SimulatorFile())
            {
                int count = 0;
                using (var connector = Open(sim, d => count++))
                {
                    SimulatorFile.WaitFor(() => count > 0, "first data");
                    connector.Close();
                    connector.Open();
                    // The count is reset after reopening, so the wait below counts only polls made
                    // by the reopened connector.
                    count = 0;
                    SimulatorFile.WaitFor(() => count > 0, "data after reopening");
                    connector.SetDateTime(new DateTime(2026, 1, 1, 0, 0, 0));
                    // 1 January is day 1 of the year.
                    Assert.Equal(1, BitConverter.ToUInt16(sim.Read(0x023E, 2), 0));

                    // once closed, the setters refuse instead of waiting for the lock for ever
                    connector.Close();
                    // Running the setters on another task behind a 60-second wait turns a setter
                    // that blocks into a failed assertion instead of a test run that hangs.
                    var setters = Task.Run(() =>
                    {
                        Assert.Throws<FlightSimulatorException>(() => connector.SetDateTime(DateTime.UtcNow));
                        Assert.Throws<FlightSimulatorException>(() => connector.FillFuel());
                    });
                    Assert.True(setters.Wait(TimeSpan.FromSeconds(60)), "the setters after Close");
                }
            }
        }

        [Fact]
        public void Close_WritesTheExportOfWhatWasPolled()
        {
            using (var sim = new SimulatorFile())
            {
                var folder = Path.Combine(sim.Folder, "export");
                int count = 0;
                var connector = Open(sim, d => count++);
                connector.AttachExporter(new FSExport(folder));
                // More than two polls leave a header and at least two data rows, which the length
                // check below needs.
                SimulatorFile.WaitFor(() => count > 2, "data");
                connector.Close();
                var lines = File.ReadAllLines(Directory.GetFiles(folder, "*.csv").Single());
                Assert.StartsWith("DataDateTime,", lines[0]);
                Assert.True(lines.Length >= 3);
                Assert.EndsWith(",\"Cessna Skyhawk\"", lines[1]);
                // A second Close must not write another CSV file.
                connector.Close();
                Assert.Single(Directory.GetFiles(folder, "*.csv"));
            }
        }
    }
}
