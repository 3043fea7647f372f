/*
 * Tests the realism check of the simulators' cfg files and the reading of an aircraft's cfg and
 * air file. Each test writes its files to disk, either a temporary cfg or a SimulatorFile folder,
 * and removes them afterwards. The configs are expected to report trouble through IsValid, IsError
 * and their messages rather than by throwing.
 */
using System.IO;
using DORLERO.FlightSimulator.Common.Configuration;
using Xunit;

namespace Duenna.Tests.Common
{
    // SimulatorFile sets the process's environment, which the FSUIPC tests read.
    [Collection("FSUIPC")]
    public class ConfigTests
    {
        [Fact]
        public void SimConfig_ChecksTheRealismSettings()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, SimulatorFile.ValidCfg);
                var config = new FSXConfig(file);
                Assert.True(config.IsValid);
                Assert.Equal(string.Empty, config.Message.ToString());

                // The new line differs in key case and ends in a comment after ';', yet is still
                // read as UnlimitedFuel True; Parse(true) rereads the file into the same object.
                File.WriteAllText(file, SimulatorFile.ValidCfg.Replace("UnlimitedFuel=False", "unlimitedfuel=True ; cheat"));
                config.Parse(true);
                Assert.False(config.IsValid);
                Assert.Equal("  UnlimitedFuel: True [NOT OK - SHOULD BE false]", config.Message.ToString().TrimEnd());

                // FS2004 writes its crash detection as a number
                File.WriteAllText(file, SimulatorFile.ValidCfg.Replace("CrashDetection=True", "CrashDetection=1"));
                Assert.True(new FS9Config(file).IsValid);
                // The FSX check accepts only the text form, so the same file fails there.
                Assert.False(new FSXConfig(file).IsValid);

                var missing = new P3DConfig(file + ".missing");
                // A missing file sets IsError with a message instead of throwing from the
                // constructor.
                Assert.True(missing.IsError);
                Assert.Equal("Config file cannot be found", missing.ErrorMessage);

                // a simulator without a cfg to check stays valid when polled
                var noCfg = new FS2020Config();
                noCfg.Parse();
                Assert.True(noCfg.IsValid);
                Assert.False(noCfg.IsError);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AircraftConfig_ReadsTheCfgAndHashesTheAirFile()
        {
            using (var sim = new SimulatorFile())
            {
                var config = new AircraftConfig(sim.Folder, Path.Combine("Aircraft", "c172.air"));
                Assert.False(config.IsError);
                Assert.True(config.IsValid);
                Assert.Equal("C172", config.Configurations["Model Name"]);
                Assert.Equal("124", config.Configurations["Cruise Speed"]);
                // A field with no value is expected as an empty string rather than an exception
                // from the lookup.
                Assert.Equal(string.Empty, config.Configurations["Max Mach"]);
                // SHA-1 of "air"
                Assert.Equal("d1d9b9355fa9cd3e4b1949bbb0844e83dfa1c854", config.AirFileHash);

                File.Delete(Path.Combine(sim.Folder, "Aircraft", "aircraft.cfg"));
                // Without aircraft.cfg beside the air file, the config is both in error and not
                // valid.
                var missing = new AircraftConfig(sim.Folder, Path.Combine("Aircraft", "c172.air"));
                Assert.True(missing.IsError);
                Assert.False(missing.IsValid);
                Assert.StartsWith("Aircraft.cfg File Not Found", missing.Message);
            }
        }
    }
}
