/*
 * Exercises the monitor through MonitorHarness by writing simulator offsets and then waiting for
 * the MonitorData that results. The tests check pre-flight checks, whole flights and their
 * endings, baton errors, the automatic baton, simulator commands and tracker callbacks. Each test
 * owns a fresh harness inside using, so the simulator file and monitor are torn down even when an
 * assertion fails. The FSUIPC collection makes the tests run one at a time against the single
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using DORLERO.FlightSimulator.Common.Data;
using EW.Duenna;
using EW.Duenna.Builders;
using EW.Duenna.Enums;
using EW.Duenna.Interfaces;
using EW.Duenna.Map;
using System.Threading.Tasks;
using Xunit;

namespace Duenna.Tests.Monitor
{
    [Collection("FSUIPC")]
    public class MonitorTests
    {
        [Fact]
        public void Start_ReportsThePreFlightChecks()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                // Without a taken baton the monitor is armed but not in flight, and a parked
                // aircraft with the valid realism cfg raises no messages.
                Assert.Equal(DuennaState.ArmedNotInFlight, h.Data.State);
                Assert.Equal(FlightStatus.WithinBatonCriteria, h.Data.FlightStatus);
                Assert.Equal("Microsoft Flight Simulator X", h.Data.FlightSimulator);
                // Matches the FSUIPC version number SimulatorFile writes by default.
                Assert.Equal("4.974", h.Data.FSUIPCConnected);
                Assert.Empty(h.Data.Messages);

                // Writing 1 here is what the monitor reads as slew. Before flight, it gives
                // NotValidFlight with a single SLEW MODE ACTIVE message.
                h.Sim.Write(0x05DC, (ushort)1);
                h.WaitFor(d => d.FlightStatus == FlightStatus.NotValidFlight, "slew to be refused");
                Assert.StartsWith("SLEW MODE ACTIVE", h.Data.Messages.Single());
                // Taking the baton while the status is NotValidFlight leaves the state
                // ArmedNotInFlight, as asserted below.
                h.Monitor.TakeBaton();

                // Slew is cleared first, so only the airborne and paused messages remain, in that
                // order.
                h.Sim.Write(0x05DC, (ushort)0);
                h.Sim.SetAltitude(3000, false);
                h.Sim.Write(0x0264, (short)1);
                h.WaitFor(d => d.Messages.Count == 2, "the aircraft in the air and paused");
                Assert.Equal(FlightStatus.NotValidFlight, h.Data.FlightStatus);
                Assert.StartsWith("NOT ON THE GROUND", h.Data.Messages[0]);
                Assert.Equal("SIMULATOR PAUSED", h.Data.Messages[1]);
                Assert.Equal(DuennaState.ArmedNotInFlight, h.Data.State);

                // Back on the ground but still paused, the status goes down only to
                // PossibleViolation.
                h.Sim.SetAltitude(0, true);
                h.WaitFor(d => d.FlightStatus == FlightStatus.PossibleViolation, "a paused aircraft on the ground");
                // The new aircraft path points into a folder with no aircraft.cfg beside it. The
                // wait accepts only two messages, with the configuration one second.
                h.Sim.WriteString(0x3C00, "Other/c172.air", 0x100);
                h.Sim.WriteString(0x3D00, "Other aircraft", 0x100);
                h.WaitFor(d => d.Messages.Count == 2 && d.Messages[1].StartsWith("AIRCRAFT CONFIGURATION"), "a missing aircraft.cfg");
            }
        }

        [Fact]
        public void AWholeFlight_IsValidatedWithTextAndMap()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                h.Monitor.TakeBaton();
                // A parked aircraft goes InFlight as soon as the baton is taken, and the departure
                // is the airport closest at that moment.
                h.WaitFor(d => d.State == DuennaState.InFlight, "the take");
                Assert.Equal("EGLL", h.Data.DepartureAirport.ICAO);
                // Fly sets 300 kts and 3,000 ft, which the MaxAltitude and MaxGroundSpeed checks
                // below rely on.
                h.Fly(MonitorHarness.Heathrow, MonitorHarness.Gatwick);
                h.WaitFor(d => d.MaxAltitude.TotalFeet > 2999, "the climb");
                h.Land();
                h.Monitor.DropBaton();

                // Single relies on the validation having been raised by the time DropBaton
                // returns, before the Stopped state is waited for.
                var validation = h.Validations.Single();
                h.WaitFor(d => d.State == DuennaState.Stopped, "the drop");
                Assert.Equal(FlightStatus.WithinBatonCriteria, h.Data.FlightStatus);
                Assert.Equal(0, h.Data.NumBatonErrors);
                // The straight line from Heathrow to Gatwick is about 22 nm. The range allows for
                // the stepwise path and rounding.
                Assert.InRange(h.Data.BatonDistance.TotalNauticalMiles, 21, 23);
                Assert.Equal(300, h.Data.MaxGroundSpeed.TotalKnots, 0);
                Assert.Contains("Departure :          EGLL (London Heathrow), London, United Kingdom", validation.ValidationText);
                Assert.Contains("Arrival :            EGKK (London Gatwick), London, United Kingdom", validation.ValidationText);
                Assert.Contains("Flight Status :      FLIGHT VALID", validation.ValidationText);
                Assert.Contains("Program Version :    1.2.3.4", validation.ValidationText);
                // The placeholder is still present in the monitor's own text; the view-model test
                // checks that it is gone from the saved log.
                Assert.Contains("@TRACKINGDATA@", validation.ValidationText);
                var image = (Bitmap)validation.ValidationImage;
                Assert.Equal(new Size(600, 450), image.Size);
                // The centre pixel comes from the map the image builder fetched; the no-map test
                // below expects light grey there instead.
                Assert.Equal(Color.FromArgb(0xE8, 0xEF, 0xE4).ToArgb(), image.GetPixel(300, 200).ToArgb());

                h.Monitor.ResetBaton();
                // Reset rearms the baton, clears the error count and sets the departure ICAO to an
                // empty string.
                h.WaitFor(d => d.State == DuennaState.ArmedNotInFlight && d.NumBatonErrors == 0 && d.DepartureAirport.ICAO == string.Empty, "the reset");
            }
        }

        [Fact]
        public void BatonErrors_RaiseTheStatusAndCountOnce()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                h.Monitor.TakeBaton();
                h.WaitFor(d => d.State == DuennaState.InFlight, "the take");

                // Setting 1 here starts an overspeed. The count rises at once, but the status
                // waits for the duration.
                h.Sim.Write(0x036D, (byte)1);
                h.WaitFor(d => d.NumOverspeed == 1, "the overspeed");
                // Durations follow the simulator clock, not wall time: 15 s is under the limit,
                // and 25 s in total passes it.
                h.AdvanceSimTime(TimeSpan.FromSeconds(15));
                Assert.Equal(FlightStatus.WithinBatonCriteria, h.Data.FlightStatus);
                h.AdvanceSimTime(TimeSpan.FromSeconds(10));
                h.WaitFor(d => d.FlightStatus == FlightStatus.PossibleViolation, "the long overspeed");
                Assert.Equal("Overspeed longer than 20 seconds", h.Data.LastError);
                h.Sim.Write(0x036D, (byte)0);
                // The overspeed's length is the simulator time that passed while the flag was set,
                // exactly 15 + 10 = 25 s.
                h.WaitFor(d => d.OverSpeed == TimeSpan.FromSeconds(25), "the overspeed's end");

                // 512 reads as a 2x simulation rate (SimulatorFile starts at 256), and it makes
                // the flight not valid outright.
                h.Sim.Write(0x0C1A, (short)512);
                h.WaitFor(d => d.FlightStatus == FlightStatus.NotValidFlight, "the rate change");
                h.AdvanceSimTime(TimeSpan.FromSeconds(1));
                // The rate goes back to normal and slew starts before the same wait; slew adds the
                // third error.
                h.Sim.Write(0x0C1A, (short)256);
                h.Sim.Write(0x05DC, (ushort)1);
                h.WaitFor(d => d.NumBatonErrors == 3, "slew");
                // Another second of simulator time with slew still on must not count it again, so
                // each occurrence counts once.
                h.AdvanceSimTime(TimeSpan.FromSeconds(1));
                Assert.Equal(3, h.Data.NumBatonErrors);
                Assert.Equal(FlightStatus.NotValidFlight, h.Data.FlightStatus);
                Assert.Equal(new[] { "Overspeed longer than 20 seconds", "Simulation rate changed to 2x", "Slew mode used" }, h.Data.Messages);

                h.Sim.Write(0x05DC, (ushort)0);
                // 90 on the fuel field's scale, above the 50 SimulatorFile starts with, reads as
                // fuel added in flight.
                h.Sim.Write(0x0B7C, 90 * 128 * 65536);
                h.WaitFor(d => d.NumBatonErrors == 4, "the fuel added");
                // This is about 0.52° north of Heathrow, roughly 31 nm, in one change, and it
                // counts as a position jump.
                h.Sim.SetPosition(52, 0);
                h.WaitFor(d => d.NumBatonErrors == 5, "the position jump");
                Assert.StartsWith("Position jump", h.Data.LastError);
                // Changing only the aircraft path, with the title left as it was, is enough for
                // the change to be reported.
                h.Sim.WriteString(0x3C00, "Other/c172.air", 0x100);
                h.WaitFor(d => d.LastError == "Aircraft changed", "the aircraft change");
            }
        }

        [Fact]
        public void AutoBaton_TakesTheBatonWhenMovingUnlessNotValid()
        {
            using (var h = new MonitorHarness())
            {
                int disarmed = 0;
                // Counted on the event's thread and read inside WaitFor's condition.
                h.Monitor.AutoBatonDisarmed += (s, e) => disarmed++;
                h.Start();
                h.Monitor.SetAutoBaton(true);
                // With the auto baton on and the aircraft parked, the state is the armed one that
                // waits for movement.
                h.WaitFor(d => d.State == DuennaState.ArmedButNotInFlightNearbyAircraft, "the armed baton");
                h.Monitor.SetAutoBaton(false);
                h.WaitFor(d => d.State == DuennaState.ArmedNotInFlight, "the disarmed baton");

                // Arming during slew is allowed, but the status is NotValidFlight, so the movement
                // below disarms instead of taking the baton.
                h.Sim.Write(0x05DC, (ushort)1);
                h.Monitor.SetAutoBaton(true);
                h.WaitFor(d => d.State == DuennaState.ArmedButNotInFlightNearbyAircraft && d.FlightStatus == FlightStatus.NotValidFlight, "armed while slewing");
                h.Sim.SetSpeed(10);
                h.WaitFor(d => disarmed == 1 && d.State == DuennaState.ArmedNotInFlight, "the auto baton disarmed without a flight");

                h.Sim.SetSpeed(0);
                h.Sim.Write(0x05DC, (ushort)0);
                // The auto baton is armed again only after the status is valid and the aircraft
                // has stopped, so the next movement counts as a take.
                h.WaitFor(d => d.FlightStatus == FlightStatus.WithinBatonCriteria && d.GroundSpeed.TotalKnots < 1, "ready again");
                h.Monitor.SetAutoBaton(true);
                h.Sim.SetSpeed(10);
                h.WaitFor(d => d.State == DuennaState.InFlight, "the baton taken by moving");
                // There are two disarm events: one from moving while slewing, and one raised when
                // moving takes the baton.
                Assert.Equal(2, disarmed);
            }
        }

        [Fact]
        public void FlightEndings_CrashAndDropInTheAir()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                h.Monitor.TakeBaton();
                h.WaitFor(d => d.State == DuennaState.InFlight, "the take");
                // A non-zero value here reads as a crash. The flight ends at once, and its
                // validation says FLIGHT CRASHED.
                h.Sim.Write(0x0840, (short)1);
                h.WaitFor(d => d.State == DuennaState.Crashed, "the crash");
                Assert.Equal(FlightStatus.Crashed, h.Data.FlightStatus);
                Assert.Contains("Flight Status :      FLIGHT CRASHED", h.Validations.Single().ValidationText);

                h.Monitor.ResetBaton();
                // The crash flag is cleared after the reset; the wait needs both the armed state
                // and a valid status.
                h.Sim.Write(0x0840, (short)0);
                h.WaitFor(d => d.State == DuennaState.ArmedNotInFlight && d.FlightStatus == FlightStatus.WithinBatonCriteria, "the reset");
                h.Monitor.TakeBaton();
                h.WaitFor(d => d.State == DuennaState.InFlight, "the second take");
                h.Sim.SetAltitude(3000, false);
                h.WaitFor(d => d.Altitude.TotalFeet > 2999, "the climb");
                // Dropping while still airborne at 3,000 ft ends the flight as Aborted, and the
                // newest validation says so.
                h.Monitor.DropBaton();
                h.WaitFor(d => d.State == DuennaState.Stopped, "the drop");
                Assert.Equal(FlightStatus.Aborted, h.Data.FlightStatus);
                Assert.Contains("FLIGHT ABORTED", h.Validations.Last().ValidationText);
            }
        }

        [Fact]
        public void LostConnection_AbortsTheFlight()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                h.Monitor.TakeBaton();
                h.WaitFor(d => d.State == DuennaState.InFlight, "the take");
                // Removing the memory file makes every later read fail.
                System.IO.File.Delete(h.Sim.MemoryFile);
                // the connector gives up after 30 seconds of failures
                SimulatorFile.WaitFor(() => h.Data.State == DuennaState.LostConnection, "the lost connection", 180);
                // A lost connection mid-flight aborts it and still produces a validation.
                Assert.Equal(FlightStatus.Aborted, h.Data.FlightStatus);
                Assert.Contains("Flight Status :      FLIGHT ABORTED", h.Validations.Single().ValidationText);
                h.Monitor.ResetBaton();
                // Once disconnected and reset, a command that writes to the simulator throws the
                // connector's exception.
                Assert.Throws<DORLERO.FlightSimulator.Common.Connector.FlightSimulatorException>(() => h.Monitor.SyncDateTime());
            }
        }

        [Fact]
        public void DisabledAutopilot_IsSwitchedOffInFlight()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                // Set before the take, so the flight starts with AutopilotDisabled already true.
                h.Monitor.SetDisableAutopilot(true);
                h.Monitor.TakeBaton();
                h.WaitFor(d => d.State == DuennaState.InFlight && d.AutopilotDisabled, "the take");
                // The autopilot is switched on in flight. The monitor writes it back to 0 and puts
                // its message text into the simulator.
                h.Sim.Write(0x07BC, 1u);
                SimulatorFile.WaitFor(() => Encoding.ASCII.GetString(h.Sim.Read(0x3380, 9)) == "FS Duenna", "the message in the simulator");
                // Read only after the message has appeared.
                Assert.Equal(0u, BitConverter.ToUInt32(h.Sim.Read(0x07BC, 4), 0));
            }
        }

        [Fact]
        public void SyncTimeAndTopUpFuel_ChangeTheSimulator()
        {
            using (var h = new MonitorHarness())
            {
                h.Start();
                h.Monitor.SyncDateTime();
                // Sync sets the simulator clock from UTC; five minutes allows for the polling
                // delay.
                h.WaitFor(d => Math.Abs((d.FlightSimDateTime - DateTime.UtcNow).TotalMinutes) < 5, "the synced time");
                h.Monitor.TopUpFuel();
                // TopUpFuel has written by the time it returns, so no wait is needed. 100 × 128 ×
                // 65536 is twice the 50 written at start.
                Assert.Equal(100 * 128 * 65536, BitConverter.ToInt32(h.Sim.Read(0x0B7C, 4), 0));
            }
        }

        /// <summary>
        /// Records each callback as a short string under a lock, since the monitor calls it from
        /// its own thread. StartTrackingAsync returns "1" as its result.
        /// </summary>
        private class RecordingTracker : ITracker
        {
            public readonly List<string> Calls = new List<string>();

            public Task<string> StartTrackingAsync(FSData data, Airport closest)
            {
                lock (Calls) Calls.Add("start " + closest.ICAO);
                return Task.FromResult("1");
            }

            public Task SendTrackingPointAsync(FSData data)
            {
                lock (Calls) Calls.Add("point");
                return Task.CompletedTask;
            }

            public Task StopTrackingAsync(FSData data, Airport closest, FlightStatus status)
            {
                lock (Calls) Calls.Add("stop " + status);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void Trackers_AreToldOfStartPointsAndStop()
        {
            using (var h = new MonitorHarness())
            {
                var tracker = new RecordingTracker();
                h.Monitor.AddTracker(tracker);
                // The delegate's entry comes before the tracker's start, which the ordering
                // assertion below relies on.
                h.Monitor.AddDelegate(() => { lock (tracker.Calls) tracker.Calls.Add("delegate"); });
                h.Start();
                h.Monitor.TakeBaton();
                // More than two points shows that points keep being sent while the baton is held.
                SimulatorFile.WaitFor(() => { lock (tracker.Calls) return tracker.Calls.Count(c => c == "point") > 2; }, "points");
                h.Sim.Write(0x05DC, (ushort)1);
                h.WaitFor(d => d.FlightStatus == FlightStatus.NotValidFlight, "slew");
                h.Monitor.DropBaton();
                // The stop is reported after DropBaton returns, so the test waits for it to become
                // the last call.
                SimulatorFile.WaitFor(() => { lock (tracker.Calls) return tracker.Calls.Last().StartsWith("stop"); }, "the stop");
                lock (tracker.Calls)
                {
                    Assert.Equal(new[] { "delegate", "start EGLL", "point" }, tracker.Calls.Take(3));
                    // The stop carries the final status, NotValidFlight after slew.
                    Assert.Equal("stop NotValidFlight", tracker.Calls.Last());
                }
            }
        }

        [Fact]
        public void ImageBuilder_MakesTheImageWithoutAMap()
        {
            Services.EnsureStarted();
            var data = new MonitorData();
            data.FlightPath.Add(MonitorHarness.Heathrow);
            // With an empty token the centre pixel is light grey, not the map colour the
            // full-flight test expects; the output size is still 600×450.
            var image = (Bitmap)ImageBuilder.CreateBuilder(MapBoxBuilder.CreateBuilder(string.Empty), new Bitmap(20, 20)).Build(data);
            Assert.Equal(new Size(600, 450), image.Size);
            Assert.Equal(Color.LightGray.ToArgb(), image.GetPixel(300, 200).ToArgb());
        }
    }
}
