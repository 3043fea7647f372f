/*
 * Runs the baton rules over the connector's stream of snapshots. Start hooks the data and error
 * handlers and opens the connector. On each tick, under the one sync lock, data is updated and
 * then, depending on the state, CheckBeforeFlight, an automatic StartFlight or CheckFlight runs.
 * TakeBaton, DropBaton and a lost connection also start or end flights. EndFlight builds the
 * validation through the configured builders, and Track queues the start, point and stop calls for
 * each tracker. Events are raised only after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Interfaces;
using EW.Duenna.Enums;
using EW.Duenna.Interfaces;

namespace EW.Duenna
{
    /// <summary>
    /// Watches the simulator through the connector and applies the baton rules: checks before
    /// the flight, baton errors during it, and the validation when it ends. Every connector data
    /// event is handled under one lock, as are the pilot's commands.
    /// </summary>
    public class Monitor : IMonitor
    {
        /// <summary>
        /// With the auto baton armed, a ground speed above this takes the baton, or falls back to
        /// manual arming when the checks found the flight invalid.
        /// </summary>
        private const double AUTOBATON_SPEED_KTS = 5;
        /// <summary>
        /// A new path point is stored only once the aircraft is at least this far from the last
        /// stored point, even at taxi speed, so FlightPath grows with distance rather than with
        /// ticks.
        /// </summary>
        private const double PATH_STEP_NM = 1;

        private readonly MonitorConfiguration configuration;
        private readonly IFlightSimConnector connector;
        private readonly object sync = new object();
        private readonly List<Action> delegates = new List<Action>();
        /// <summary>
        /// Each tracker's last call; start, points and stop run one after the other.
        /// </summary>
        private readonly Dictionary<ITracker, Task> trackers = new Dictionary<ITracker, Task>();
        /// <summary>
        /// The baton errors going on now; each is counted once when it starts.
        /// </summary>
        private readonly HashSet<string> activeErrors = new HashSet<string>();

        private ILogger logger = NullLogger.Instance;
        /// <summary>
        /// The live state and figures. Start, StartFlight and ResetBaton replace the whole object,
        /// so listeners get data.Copy() taken inside the lock rather than this object.
        /// </summary>
        private MonitorData data = new MonitorData();
        /// <summary>
        /// The newest snapshot, null until the first tick, which TakeBaton checks. During a flight
        /// it is never null, because StartFlight starts from it.
        /// </summary>
        private FSData lastData;
        /// <summary>
        /// The snapshot at the take; changes of aircraft are judged against it for the whole
        /// flight.
        /// </summary>
        private FSData takeData;
        /// <summary>
        /// Read without the lock on every flight tick, so a change takes effect on the next tick,
        /// while data.AutopilotDisabled keeps the value from the take.
        /// </summary>
        private bool disableAutopilot;
        /// <summary>
        /// The start of the current overspeed or inverted spell on the simulator's clock, null
        /// while no spell is running; the Before fields hold the total time of ended spells.
        /// </summary>
        private DateTime? overspeedStarted;
        private DateTime? invertedStarted;
        private TimeSpan overspeedBefore;
        private TimeSpan invertedBefore;

        public event EventHandler<MonitorEventArgs> DataReceived;
        public event EventHandler<ValidationEventArgs> ValidationReceived;
        public event EventHandler AutoBatonDisarmed;

        public Monitor(MonitorConfiguration configuration)
        {
            this.configuration = configuration;
            connector = configuration.FlightSim;
        }

        /// <summary>
        /// A completed task as the first link lets the first call run at once; adding the same
        /// tracker again restarts its chain.
        /// </summary>
        public void AddTracker(ITracker tracker)
        {
            lock (sync)
                trackers[tracker] = Task.CompletedTask;
        }

        public void AddDelegate(Action delegateMethod)
        {
            lock (sync)
                delegates.Add(delegateMethod);
        }

        public void AttachLogger(ILogger logger)
        {
            this.logger = logger;
        }

        public void Start()
        {
            connector.AttachLogger(logger);
            // Detaching first keeps a second Start from hooking the handlers twice. They are
            // hooked before Open so that no tick is missed.
            Detach();
            connector.SimulatorDataReceived += Connector_SimulatorDataReceived;
            connector.SimulatorError += Connector_SimulatorError;
            // Every Start begins a fresh armed session, and figures from any earlier flight are
            // dropped.
            lock (sync)
                data = new MonitorData { State = DuennaState.ArmedNotInFlight };
            try
            {
                connector.Open();
            }
            catch (Exception)
            {
                // A failed Open leaves nothing hooked and the state NotConnected, and the
                // exception goes back to the caller.
                Detach();
                lock (sync)
                    data.State = DuennaState.NotConnected;
                throw;
            }
            logger.Log("Monitor started", true);
        }

        public void Stop()
        {
            // No validation or tracker stop is made here, even during a flight; the state only
            // becomes NotConnected.
            Detach();
            connector.Close();
            lock (sync)
                data.State = DuennaState.NotConnected;
        }

        public void TakeBaton()
        {
            lock (sync)
            {
                // Taking the baton needs an armed state, a status other than NotValidFlight and at
                // least one snapshot; otherwise the call does nothing.
                if (!IsArmed || data.FlightStatus == FlightStatus.NotValidFlight || lastData == null)
                    return;
                StartFlight();
            }
        }

        public void DropBaton()
        {
            ValidationEventArgs validation;
            lock (sync)
            {
                if (data.State != DuennaState.InFlight)
                    return;
                // On the ground the running status stands; in the air the flight is Aborted.
                validation = EndFlight(lastData.Aircraft.OnGround ? data.FlightStatus : FlightStatus.Aborted, DuennaState.Stopped, lastData);
            }
            // Raised after the lock is released, so handlers don't run while it is held.
            ValidationReceived?.Invoke(this, validation);
        }

        public void ResetBaton()
        {
            lock (sync)
            {
                // Only ended sessions reset: Stopped or Crashed arm again, and LostConnection
                // needs a new Start. In any other state nothing changes.
                if (data.State == DuennaState.Stopped || data.State == DuennaState.Crashed)
                    data = new MonitorData { State = DuennaState.ArmedNotInFlight };
                else if (data.State == DuennaState.LostConnection)
                    data = new MonitorData { State = DuennaState.NotConnected };
            }
        }

        public void SetAutoBaton(bool autobaton)
        {
            lock (sync)
            {
                // Switches only between the two armed states; in any other state the call has no
                // effect.
                if (autobaton && data.State == DuennaState.ArmedNotInFlight)
                    data.State = DuennaState.ArmedButNotInFlightNearbyAircraft;
                else if (!autobaton && data.State == DuennaState.ArmedButNotInFlightNearbyAircraft)
                    data.State = DuennaState.ArmedNotInFlight;
            }
        }

        public void SetDisableAutopilot(bool disable)
        {
            disableAutopilot = disable;
        }

        public void SyncDateTime()
        {
            CheckConnected();
            connector.SetDateTime(DateTime.UtcNow);
        }

        public void TopUpFuel()
        {
            CheckConnected();
            connector.FillFuel();
        }

        private bool IsArmed => data.State == DuennaState.ArmedNotInFlight || data.State == DuennaState.ArmedButNotInFlightNearbyAircraft;

        /// <summary>
        /// A closed connector has no simulator to write to.
        /// </summary>
        private void CheckConnected()
        {
            var state = data.State;
            // Neither state has an open connector, so writes to the simulator are refused with a
            // FlightSimulatorException.
            if (state == DuennaState.NotConnected || state == DuennaState.LostConnection)
                throw new FlightSimulatorException("Not connected to the flight simulator");
        }

        private void Detach()
        {
            connector.SimulatorDataReceived -= Connector_SimulatorDataReceived;
            connector.SimulatorError -= Connector_SimulatorError;
        }

        private Airport FindAirport(FSData fsData, bool force) =>
            configuration.AirportFinder.FindClosestAirport(fsData.Aircraft.Position, fsData.Simulator.SimulatorVersion, force);

        private void Connector_SimulatorDataReceived(object sender, SimEventArgs e)
        {
            // A tick without a snapshot changes nothing and raises no event.
            if (e.Data == null)
                return;

            bool disarmed = false;
            ValidationEventArgs validation = null;
            MonitorData copy;
            lock (sync)
            {
                // The previous snapshot is kept for CheckFlight, which measures the step, the
                // speed allowance and the fuel change between the two.
                var previous = lastData;
                lastData = e.Data;
                UpdateSimulatorData(e.Data, FindAirport(e.Data, false));
                if (IsArmed)
                {
                    CheckBeforeFlight(e.Data);
                    // The first armed tick above 5 kts ground speed ends the auto baton in either
                    // branch, and AutoBatonDisarmed tells listeners.
                    if (data.State == DuennaState.ArmedButNotInFlightNearbyAircraft && e.Data.Aircraft.GroundSpeed.TotalKnots > AUTOBATON_SPEED_KTS)
                    {
                        disarmed = true;
                        // An invalid flight is not taken; the state falls back to
                        // ArmedNotInFlight, and TakeBaton refuses too until the checks pass.
                        if (data.FlightStatus == FlightStatus.NotValidFlight)
                            data.State = DuennaState.ArmedNotInFlight;
                        else
                            StartFlight();
                    }
                }
                else if (data.State == DuennaState.InFlight)
                {
                    // Returns a validation only when this tick ended the flight with a crash.
                    validation = CheckFlight(previous, e.Data);
                }
                copy = data.Copy();
            }

            if (disarmed)
                AutoBatonDisarmed?.Invoke(this, EventArgs.Empty);
            if (validation != null)
                ValidationReceived?.Invoke(this, validation);
            DataReceived?.Invoke(this, new MonitorEventArgs(copy));
        }

        private void Connector_SimulatorError(object sender, SimErrorArgs e)
        {
            logger.LogError(e.Exception);
            // Every error is logged, but only a lost connection changes the state.
            if (e.Exception.Error != FlightSimulatorError.CONNECTION_LOST)
                return;

            ValidationEventArgs validation = null;
            MonitorData copy;
            lock (sync)
            {
                // During a flight, the flight ends as Aborted with state LostConnection; otherwise
                // only the state changes.
                if (data.State == DuennaState.InFlight)
                    validation = EndFlight(FlightStatus.Aborted, DuennaState.LostConnection, lastData);
                else
                    data.State = DuennaState.LostConnection;
                copy = data.Copy();
            }

            if (validation != null)
                ValidationReceived?.Invoke(this, validation);
            DataReceived?.Invoke(this, new MonitorEventArgs(copy));
        }

        private void UpdateSimulatorData(FSData fsData, Airport closest)
        {
            var aircraft = fsData.Aircraft;
            data.FlightSimulator = fsData.Simulator.SimulatorVersion.Name;
            data.FSUIPCConnected = fsData.Simulator.FSUIPCVersionHumanReadable;
            data.FlightSimDateTime = fsData.Simulator.DateTimeZulu;
            data.AircraftName = aircraft.Name;
            data.AircraftAirFile = aircraft.AirFileName;
            data.AircraftAirFileHash = aircraft.AircraftConfig?.AirFileHash;
            data.AircraftEngineCount = aircraft.EngineCount;
            data.AircraftEngineType = aircraft.EngineType;
            data.Position = aircraft.Position;
            data.Altitude = aircraft.TrueAltitude;
            data.GroundSpeed = aircraft.GroundSpeed;
            data.ClosestAirport = closest;
        }

        /// <summary>
        /// Rebuilds the reasons the baton can't be taken, or is taken with a possible violation.
        /// </summary>
        private void CheckBeforeFlight(FSData fsData)
        {
            var simulator = fsData.Simulator;
            var simConfig = simulator.SimulatorVersion.SimulatorConfig;
            var aircraftConfig = fsData.Aircraft.AircraftConfig;
            var messages = new List<string>();
            // The status starts at the best value and only rises, by enum order, to the worst
            // failed check. Slew (NotValidFlight) together with pause (PossibleViolation) gives
            // NotValidFlight, with both messages kept.
            var status = FlightStatus.WithinBatonCriteria;

            void Check(bool failed, FlightStatus failedStatus, string message)
            {
                if (!failed)
                    return;
                messages.Add(message);
                if (failedStatus > status)
                    status = failedStatus;
            }

            // The simulator's cfg is parsed again on every armed tick before IsValid and its
            // message are read, so edits show up at once.
            simConfig.Parse();
            Check(simulator.IsSlew, FlightStatus.NotValidFlight, "SLEW MODE ACTIVE\r\nSlew mode must be off");
            Check(simulator.SimulationRate != 1, FlightStatus.NotValidFlight, $"SIMULATION RATE {simulator.SimulationRate}X\r\nThe simulation rate must be 1x");
            Check(simulator.IsCrashed, FlightStatus.NotValidFlight, "AIRCRAFT CRASHED");
            Check(!fsData.Aircraft.OnGround, FlightStatus.NotValidFlight, "NOT ON THE GROUND\r\nThe baton is taken on the ground");
            Check(!simConfig.IsValid, FlightStatus.NotValidFlight, "SIMULATOR SETTINGS INVALID\r\n" + SimConfigMessage(simConfig));
            Check(simulator.IsPaused, FlightStatus.PossibleViolation, "SIMULATOR PAUSED");
            // The message is built even when the check passes, so ?. keeps a null aircraft
            // configuration from throwing; a null configuration also skips the check.
            Check(aircraftConfig != null && aircraftConfig.IsError, FlightStatus.PossibleViolation, "AIRCRAFT CONFIGURATION\r\n" + aircraftConfig?.Message);

            // Messages are replaced on every tick, so they list only the problems present now.
            data.Messages.Clear();
            data.Messages.AddRange(messages);
            data.FlightStatus = status;
        }

        /// <summary>
        /// Gives ErrorMessage when the cfg itself is in error, otherwise the text of Message, which
        /// may be null.
        /// </summary>
        private static string SimConfigMessage(DORLERO.FlightSimulator.Common.Configuration.SimConfig simConfig) =>
            simConfig.IsError ? simConfig.ErrorMessage : simConfig.Message?.ToString();

        /// <summary>
        /// The take: the flight starts from the closest airport, then the delegates run, then the
        /// trackers are told.
        /// </summary>
        private void StartFlight()
        {
            var closest = FindAirport(lastData, true);
            // A fresh MonitorData, so messages and the status from the checks before the take do
            // not carry into the flight.
            data = new MonitorData { State = DuennaState.InFlight, FlightStatus = FlightStatus.WithinBatonCriteria };
            UpdateSimulatorData(lastData, closest);
            data.DepartureAirport = closest;
            data.BatonGrabbed = DateTime.UtcNow;
            data.AutopilotDisabled = disableAutopilot;
            // The path starts at the take position, so FlightPath.Last() always has a point in
            // CheckFlight and EndFlight.
            data.FlightPath.Add(lastData.Aircraft.Position);
            takeData = lastData;
            activeErrors.Clear();
            overspeedStarted = invertedStarted = null;
            overspeedBefore = invertedBefore = TimeSpan.Zero;
            logger.Log($"Baton taken at {closest.ICAO}", true);

            foreach (var delegateMethod in delegates)
                delegateMethod();

            // Copied to a local because lastData moves on with each tick, while the tracker call
            // may run later.
            var start = lastData;
            // The start is queued behind any call still running and is never dropped.
            Track(tracker => tracker.StartTrackingAsync(start, closest), false);
        }

        /// <summary>
        /// One tick in flight: the flight's figures and the baton errors. A crash ends the flight.
        /// </summary>
        private ValidationEventArgs CheckFlight(FSData previous, FSData fsData)
        {
            var aircraft = fsData.Aircraft;
            var simulator = fsData.Simulator;
            // A crash ends the flight at once, and the other checks for this tick are skipped.
            if (simulator.IsCrashed)
                return EndFlight(FlightStatus.Crashed, DuennaState.Crashed, fsData);

            data.BatonDuration = DateTime.UtcNow - data.BatonGrabbed;
            var step = previous.Aircraft.Position.DistanceTo(aircraft.Position);
            // The allowed step in nm is 1 plus twice the faster of the two ground speeds times the
            // hours between the snapshots. At 240 kts and 1 s apart that is 1 + 2 × 240 / 3600 ≈
            // 1.13 nm. A longer step counts as a jump: it adds nothing to BatonDistance and raises
            // the position error.
            var allowed = 1 + 2 * Math.Max(previous.Aircraft.GroundSpeed.TotalKnots, aircraft.GroundSpeed.TotalKnots) * (fsData.DataDateTime - previous.DataDateTime).TotalHours;
            var jumped = step.TotalNauticalMiles > allowed;
            if (!jumped)
                data.BatonDistance += step;
            if (aircraft.Position.DistanceTo(data.FlightPath.Last()).TotalNauticalMiles >= PATH_STEP_NM)
                data.FlightPath.Add(aircraft.Position);

            data.MaxGroundSpeed = FSMath.Max(data.MaxGroundSpeed, aircraft.GroundSpeed);
            data.MaxIndicatedAirSpeed = FSMath.Max(data.MaxIndicatedAirSpeed, aircraft.IndicatedAirspeed);
            data.MaxAltitude = FSMath.Max(data.MaxAltitude, aircraft.TrueAltitude);
            data.MaxMach = FSMath.Max(data.MaxMach, aircraft.Mach);

            // Overspeed and inverted times run on the simulator's clock.
            var overspeed = Duration(aircraft.IsOverspeed, simulator.DateTimeZulu, ref overspeedStarted, ref overspeedBefore, () => data.NumOverspeed++);
            // The total is the ended spells plus the current one, so a 25 s spell that has ended
            // and one now 10 s old give 35 s.
            data.OverSpeed = overspeedBefore + overspeed;
            // Inverted means a bank beyond 90° in either direction.
            var inverted = Duration(Math.Abs(aircraft.Bank) > 90, simulator.DateTimeZulu, ref invertedStarted, ref invertedBefore, () => data.NumInverted++);
            data.Inverted = invertedBefore + inverted;

            var simConfig = simulator.SimulatorVersion.SimulatorConfig;
            simConfig.Parse();
            // Each error has a key, so a condition lasting many ticks is counted once; when it
            // clears and comes back, it counts again.
            BatonError("slew", simulator.IsSlew, FlightStatus.NotValidFlight, "Slew mode used");
            BatonError("rate", simulator.SimulationRate != 1, FlightStatus.NotValidFlight, $"Simulation rate changed to {simulator.SimulationRate}x");
            // Compared with the snapshot at the take: either a different air file or a different
            // AirFileChangedCount counts.
            BatonError("aircraft", aircraft.AirFileName != takeData.Aircraft.AirFileName || aircraft.AirFileChangedCount != takeData.Aircraft.AirFileChangedCount,
                FlightStatus.NotValidFlight, "Aircraft changed");
            // More than 1 kg above the previous tick counts as fuel added: 500 kg to 501.5 kg is
            // flagged, 500 to 500.8 is not.
            BatonError("fuel", aircraft.FuelWeight.TotalKilograms > previous.Aircraft.FuelWeight.TotalKilograms + 1, FlightStatus.NotValidFlight, "Fuel added");
            BatonError("position", jumped, FlightStatus.NotValidFlight, $"Position jump of {step.TotalNauticalMiles:N1} nm");
            BatonError("config", !simConfig.IsValid, FlightStatus.NotValidFlight, "Simulator settings changed\r\n" + SimConfigMessage(simConfig));
            // Only the current spell is measured, so 25 s of overspeed against the 20 s limit is
            // flagged, while two separate 15 s spells are not.
            BatonError("overspeed", overspeed.TotalSeconds > simulator.SimulatorVersion.OverspeedTimeLimit, FlightStatus.PossibleViolation,
                $"Overspeed longer than {simulator.SimulatorVersion.OverspeedTimeLimit} seconds");

            // Checked on every tick. While the rule is on and the autopilot is engaged, it is
            // switched off again and a message is shown; simulator errors are logged and the
            // flight goes on.
            if (disableAutopilot && aircraft.AutopilotMaster)
            {
                try
                {
                    connector.SetAutopilot(false);
                    connector.DisplayMessage("FS Duenna: the autopilot is disabled for this flight", 5);
                    logger.Log("Autopilot switched off", true);
                }
                catch (FlightSimulatorException ex)
                {
                    logger.LogError(ex);
                }
            }

            // A point is dropped for any tracker whose last call is still running, so a slow
            // tracker doesn't build up a queue.
            Track(tracker => tracker.SendTrackingPointAsync(fsData), true);
            return null;
        }

        /// <summary>
        /// How long the condition has held; a new start is counted, and an ended one is added to
        /// the time before.
        /// </summary>
        private static TimeSpan Duration(bool condition, DateTime now, ref DateTime? started, ref TimeSpan before, Action counted)
        {
            // On the first true tick the spell starts now, is counted and returns zero; later true
            // ticks return now minus the start. The first false tick adds that time to before and
            // clears the start. A clock that goes backwards gives zero rather than a negative
            // time.
            if (!started.HasValue && condition)
            {
                started = now;
                counted();
            }
            var duration = started.HasValue && now > started.Value ? now - started.Value : TimeSpan.Zero;
            if (condition)
                return duration;
            before += duration;
            started = null;
            return TimeSpan.Zero;
        }

        private void BatonError(string key, bool condition, FlightStatus status, string message)
        {
            if (!condition)
            {
                activeErrors.Remove(key);
                return;
            }
            // Add returns false while the key is already active, so an ongoing error is not
            // counted again.
            if (!activeErrors.Add(key))
                return;

            data.NumBatonErrors++;
            // Only the first line, such as "Simulator settings changed", becomes LastError;
            // Messages keeps the whole text.
            data.LastError = message.Split('\r', '\n')[0];
            data.Messages.Add(message);
            if (status > data.FlightStatus)
                data.FlightStatus = status;
            logger.Log("Baton error : " + data.LastError);
        }

        /// <summary>
        /// The flight ends: the validation text and image are built and the trackers told.
        /// </summary>
        private ValidationEventArgs EndFlight(FlightStatus status, DuennaState state, FSData fsData)
        {
            var closest = FindAirport(fsData, true);
            // The given status replaces the running one outright. DropBaton on the ground passes
            // the running status back, while a crash or an abort sets its own.
            data.FlightStatus = status;
            data.State = state;
            data.BatonDropped = DateTime.UtcNow;
            data.BatonDuration = data.BatonDropped - data.BatonGrabbed;
            data.ClosestAirport = closest;
            data.ArrivalAirport = closest;
            // The end position is added unless it equals the last stored point, so the path ends
            // where the aircraft stopped.
            if (!data.FlightPath.Last().Equals(fsData.Aircraft.Position))
                data.FlightPath.Add(fsData.Aircraft.Position);
            logger.Log($"Baton dropped at {closest.ICAO} : {status}", true);

            string text = null;
            System.Drawing.Image image = null;
            try
            {
                text = configuration.TextBuilder.Build(data, configuration.ApplicationVersion);
                image = configuration.ImageBuilder.Build(data);
            }
            catch (Exception ex)
            {
                // A failed builder is logged, and the event still goes out with null text or
                // image.
                logger.LogError(ex);
            }

            Track(tracker => tracker.StopTrackingAsync(fsData, closest, status), false);
            return new ValidationEventArgs(text, image);
        }

        /// <summary>
        /// Calls each tracker after its last call; a point is left out while a call is running.
        /// </summary>
        private void Track(Func<ITracker, Task> call, bool skipWhenBusy)
        {
            foreach (var tracker in trackers.Keys.ToList())
            {
                var last = trackers[tracker];
                if (skipWhenBusy && !last.IsCompleted)
                    continue;
                // Each call runs after the previous one ends, whether that one faulted or not.
                // Unwrap waits for the call's own task, and the last link logs any fault and then
                // completes normally, so one failure never blocks the tracker's later calls.
                trackers[tracker] = last.ContinueWith(_ => call(tracker), TaskScheduler.Default).Unwrap()
                    .ContinueWith(t => { if (t.IsFaulted) logger.LogError(t.Exception.GetBaseException()); }, TaskScheduler.Default);
            }
        }
    }
}
