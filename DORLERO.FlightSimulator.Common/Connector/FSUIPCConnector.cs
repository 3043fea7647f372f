/*
 * Polls a flight simulator through the FSUIPC client library on a timer and raises each reading as
 * an FSData event. Open connects and reads the "~initial" offsets to identify the simulator, then
 * checks the WideClient, INI and FSUIPC version conditions before starting the timer. Each tick
 * reads the "~monitor" offsets, converts the raw fixed-point values into unit types through the
 * builders, exports the result and raises it. A failure is reported once; after that the last
 * snapshot is replayed until 30 seconds pass, and then the connection is declared lost. The
 * setters, the poll and Close coordinate through one integer lock word.
 */
using DORLERO.FlightSimulator.Common.Configuration;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Export;
using DORLERO.FlightSimulator.Common.Interfaces;
using FSUIPC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;
using DORLERO.FlightSimulator.Common.Builders;
using Timer = System.Timers.Timer;

namespace DORLERO.FlightSimulator.Common.Connector
{
	public sealed class FSUIPCConnector : IFlightSimConnector, IDisposable
	{
		#region Private Properties

		/// <summary>
		/// All "~monitor" offsets are refreshed together by the single Process("~monitor") call in
		/// GetSimulatorData, which scales their raw values.
		/// </summary>
		readonly Offset<Int32> ofcurrentGA = new Offset<Int32>("~monitor", 0x0020);
		readonly Offset<Int16> oftimeOffset = new Offset<Int16>("~monitor", 0x0246);
		readonly Offset<UInt16> ofseason = new Offset<UInt16>("~monitor", 0x0248);
		readonly Offset<Int16> ofpaused = new Offset<Int16>("~monitor", 0x0264);
		readonly Offset<Int16> ofcurrentMagVar = new Offset<Int16>("~monitor", 0x02A0);
		readonly Offset<Int32> ofcurrentGS = new Offset<Int32>("~monitor", 0x02B4);
		readonly Offset<Int32> ofcurrentTAS = new Offset<Int32>("~monitor", 0x02B8);
		readonly Offset<Int32> ofcurrentIAS = new Offset<Int32>("~monitor", 0x02BC);
		readonly Offset<UInt32> ofcurrentBPA = new Offset<UInt32>("~monitor", 0x02C4);
		readonly Offset<Int32> ofcurrentVS = new Offset<Int32>("~monitor", 0x02C8);
		readonly Offset<Int16> ofonGround = new Offset<Int16>("~monitor", 0x0366);
		readonly Offset<Byte> ofstallWarning = new Offset<Byte>("~monitor", 0x036C);
		readonly Offset<Byte> ofoverspeed = new Offset<Byte>("~monitor", 0x036D);
		readonly Offset<Int64> ofcurrentLatitude = new Offset<Int64>("~monitor", 0x0560);
		readonly Offset<Int64> ofcurrentLongitude = new Offset<Int64>("~monitor", 0x0568);
		readonly Offset<Int64> ofcurrentAltitude = new Offset<Int64>("~monitor", 0x0570);
		readonly Offset<Int32> ofcurrentPitch = new Offset<Int32>("~monitor", 0x0578);
		readonly Offset<Int32> ofcurrentBank = new Offset<Int32>("~monitor", 0x057C);
		readonly Offset<UInt32> ofcurrentHDG = new Offset<UInt32>("~monitor", 0x0580);
		readonly Offset<UInt16> ofslew = new Offset<UInt16>("~monitor", 0x05DC);
		readonly Offset<Byte> ofengineType = new Offset<Byte>("~monitor", 0x0609);
		readonly Offset<UInt32> ofapAvail = new Offset<UInt32>("~monitor", 0x0764);
		readonly Offset<UInt32> ofMonitorAP = new Offset<UInt32>("~monitor", 0x07BC);
		readonly Offset<UInt32> ofMonitorAT = new Offset<UInt32>("~monitor", 0x07DC);
		readonly Offset<UInt32> ofMonitorATM = new Offset<UInt32>("~monitor", 0x07E4);
		readonly Offset<Int16> ofcrashed = new Offset<Int16>("~monitor", 0x0840);
		readonly Offset<Int16> ofengineCount = new Offset<Int16>("~monitor", 0x0AEC);
		readonly Offset<Int16> ofsimulationRate = new Offset<Int16>("~monitor", 0x0C1A);
		readonly Offset<Int16> ofvisibility = new Offset<Int16>("~monitor", 0x0E8A);
		readonly Offset<Int16> ofoat = new Offset<Int16>("~monitor", 0x0E8C);
		readonly Offset<Int16> ofdewPoint = new Offset<Int16>("~monitor", 0x0E8E);
		readonly Offset<UInt16> ofcloudBase = new Offset<UInt16>("~monitor", 0x0EA4);
		readonly Offset<UInt16> ofcloudCover = new Offset<UInt16>("~monitor", 0x0EA6);
		readonly Offset<UInt16> ofpressure = new Offset<UInt16>("~monitor", 0x0EC6);
		readonly Offset<UInt16> ofsurfaceTurbuluence = new Offset<UInt16>("~monitor", 0x0F76);
		readonly Offset<UInt16> ofsurfaceGusts = new Offset<UInt16>("~monitor", 0x0F78);
		readonly Offset<Double> ofe1ff = new Offset<Double>("~monitor", 0x0918);
		readonly Offset<Double> ofe2ff = new Offset<Double>("~monitor", 0x09B0);
		readonly Offset<Double> ofe3ff = new Offset<Double>("~monitor", 0x0A48);
		readonly Offset<Double> ofe4ff = new Offset<Double>("~monitor", 0x0AE0);
		readonly Offset<Int16> ofGForce = new Offset<Int16>("~monitor", 0x11BA);
		readonly Offset<Byte> oftod = new Offset<Byte>("~monitor", 0x115E);
		readonly Offset<UInt32> ofcurrentMach = new Offset<UInt32>("~monitor", 0x11C6);
		readonly Offset<Double> ofwindZcomponent = new Offset<Double>("~monitor", 0x2DD8);
		readonly Offset<Byte> ofairportNameDisplay = new Offset<Byte>("~monitor", 0x305D);
		readonly Offset<UInt16> ofairFileChange = new Offset<UInt16>("~monitor", 0x32FC);
		readonly Offset<Byte> ofready = new Offset<Byte>("~monitor", 0x3364);
		readonly Offset<Double> ofwindSpeed = new Offset<Double>("~monitor", 0x3488);
		readonly Offset<Double> ofwindDirection = new Offset<Double>("~monitor", 0x3490);
		readonly Offset<Double> ofcurrentPressureAlt = new Offset<Double>("~monitor", 0x34B0);
		readonly Offset<UInt32> ofEng1Boost = new Offset<UInt32>("~monitor", 0x383c);
		readonly Offset<Double> ofEng1BoostDur = new Offset<Double>("~monitor", 0x3840);

		/// <summary>
		/// String offsets take a byte length, here 0x100.
		/// </summary>
		readonly Offset<String> ofairFile = new Offset<String>("~monitor", 0x3C00, 0x100);
		readonly Offset<String> ofaircraftName = new Offset<String>("~monitor", 0x3D00, 0x100);
		/// <summary>
		/// These use the same addresses as the monitor autopilot fields but sit in their own group,
		/// so SetAutopilot can process them separately from polling.
		/// </summary>
		readonly Offset<UInt32> ofSetAP = new Offset<UInt32>("~ap", 0x07BC);
		readonly Offset<UInt32> ofSetAT = new Offset<UInt32>("~ap", 0x07DC);
		readonly Offset<UInt32> ofSetATM = new Offset<UInt32>("~ap", 0x07E4);

		/// <summary>
		/// Read once in Open to pick the simulator and find its install path.
		/// </summary>
		readonly Offset<Byte> ofSimSpecificVersion = new Offset<Byte>("~initial", 0x3124);
		readonly Offset<UInt16> ofSimVersion = new Offset<UInt16>("~initial", 0x3308);
		readonly Offset<String> ofFSLocation = new Offset<String>("~initial", 0x3E00, 0x100);
		/// <summary>
		/// The true argument makes these write-only, so processing "~displaytext" sends the message
		/// and duration.
		/// </summary>
		readonly Offset<String> ofDisplayMessage = new Offset<String>("~displaytext", 0x3380, 0x80, true);
		readonly Offset<Int16> ofDisplayDuration = new Offset<Int16>("~displaytext", 0x32FA, true);

		private FlightSimFactory factory = new FlightSimFactory();
		/// <summary>
		/// Default instances used until AttachLogger or AttachExporter replaces them.
		/// </summary>
		private ILogger logger = NullLogger.Instance;
		private IFSExport export = NullExport.Instance;

		/// <summary>
		/// True from the first failed poll until a poll succeeds; errorStarted then holds the UTC
		/// time of that first failure, or the DateTime default when there is none.
		/// </summary>
		private Boolean errorOccured = false;
		/// <summary>
		/// Lock word shared by the timer thread and callers: 0 means free, 1 a poll is running, 2 a
		/// setter is running, and -1 Close has claimed it. It is taken with
		/// Interlocked.CompareExchange and released by writing 0.
		/// </summary>
		private Int32 syncObject;
		private String fsuipcVersionString = String.Empty;
		/// <summary>
		/// The last aircraft name seen; a change reloads aircraftConfig.
		/// </summary>
		private String aircraftName = String.Empty;
		/// <summary>
		/// Keeps the Connection Lost error to one report per Open.
		/// </summary>
		private Boolean lostConnectionThrown = false;
		/// <summary>
		/// Replayed to subscribers while errors persist.
		/// </summary>
		private FSData lastDataSent;
		private DateTime errorStarted;
		/// <summary>
		/// Created by Open, and the setters add to it, so they need Open to have run first.
		/// </summary>
		private List<FlightSimulatorException> exceptionList;

		PayloadServices payload;
		Statistics stats;
		readonly Timer timer;
		Version fsuipcVersion;
		IFlightSim fsVersion;
		IAircraftConfig aircraftConfig;

		#endregion

		#region Public Properties

		public String CustomINILocation { get; set; }

		#endregion Public Properties

		#region Events

		/// <summary>
		/// Raised on the timer thread for each snapshot, including replays of the last one during
		/// an error run.
		/// </summary>
		public event EventHandler<SimEventArgs> SimulatorDataReceived;

		/// <summary>
		/// Raised on the timer thread for the first failure of an error run and again for
		/// connection loss.
		/// </summary>
		public event EventHandler<SimErrorArgs> SimulatorError;

		#endregion Events

		#region Constructor

		/// <summary>
		/// Polls every 50 ms by default.
		/// </summary>
		public FSUIPCConnector() : this(50)
		{

		}

		public FSUIPCConnector(Double pollingInterval)
		{
			// AutoReset keeps ticks firing. A tick that finds the lock held does nothing, so
			// overlapping ticks are dropped rather than queued.
			timer = new Timer(pollingInterval)
			{
				AutoReset = true,
			};

			timer.Elapsed += Timer_Elapsed;

			// Recent poll durations in milliseconds feed UpdateTimerInterval; 1000 is the stack's
			// capacity argument.
			timerIntervals = new LimitedStack<long>(1000);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Attach an instance of the logger to the FSUIPC Connector.
		/// </summary>
		public void AttachLogger(ILogger logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Attach an instance of the Exporter to the FSUIPC Connector.
		/// </summary>
		public void AttachExporter(IFSExport export)
		{
			this.export = export;
		}

		/// <summary>
		/// Starts the FSUIPC Connector.
		/// </summary>
		public void Open()
		{
			// Resets the error and lock state, so the connector can be opened again after Close or
			// after a lost connection.
			exceptionList = new List<FlightSimulatorException>();
			errorOccured = false;
			errorStarted = new DateTime();
			lostConnectionThrown = false;
			syncObject = 0;

			try
			{
				FSUIPCConnection.Open();
				// The factory uses the two version offsets and the install path from this read to
				// choose the IFlightSim.
				FSUIPCConnection.Process("~initial");
				fsVersion = factory.GetFlightSim(ofSimVersion.Value, ofSimSpecificVersion.Value, ofFSLocation.Value);

				// A custom INI location only takes effect if it is set before Open.
				if (!String.IsNullOrEmpty(CustomINILocation))
					fsVersion.SimulatorConfig.UpdateConfigLocation(CustomINILocation);

				payload = FSUIPCConnection.PayloadServices;
				stats = FSUIPCConnection.Statistics;

				fsuipcVersion = new Version(FSUIPCConnection.FSUIPCVersion.Major, FSUIPCConnection.FSUIPCVersion.Minor, FSUIPCConnection.FSUIPCVersion.Build);
				fsuipcVersionString = FSUIPCConnection.FSUIPCVersion.ToString();
				logger.Log($"FSUIPC : {fsuipcVersionString}");
				logger.Log($"Flight Sim : {fsVersion.Name}");
				logger.Log($"Flight Sim Location : {fsVersion.FlightSimulatorPath}");

				// Each rejection closes the connection before throwing, so the timer is never
				// started.
				if (FSUIPCConnection.IsConnectedToWideClient)
				{
					FSUIPCConnection.Close();
					throw new FlightSimulatorException("WideClient Connection has been refused");
				}

				// Compared by reference with the UnknownFlightSimulator singleton.
				if (fsVersion == UnknownFlightSimulator.Instance)
				{
					FSUIPCConnection.Close();
					throw new FlightSimulatorException($"Unknown Flight Simulator. Offset 3308 = {ofSimVersion.Value}, Offset 3124 = {ofSimSpecificVersion.Value}");
				}

				if (fsVersion.SimulatorConfig.IsError)
				{
					FSUIPCConnection.Close();
					throw new FlightSimulatorException($"Unable to read FS INI File. Error : {fsVersion.SimulatorConfig.ErrorMessage}");
				}

				if (!fsVersion.CheckFSUIPCVersion(fsuipcVersion))
				{
					FSUIPCConnection.Close();
					throw new FlightSimulatorException($"Incompatible FSUIPC Version. Version Found = {fsuipcVersionString}, Version Needed = {fsVersion.FSUIPCVersionNeeded}");
				}

				// Polling starts only after every check has passed.
				timer.Start();
			}
			catch (FSUIPCException ex)
			{
				// A connection opened above but not yet polling is closed, so Open can be tried again.
				if (FSUIPCConnection.IsOpen && !timer.Enabled)
					FSUIPCConnection.Close();
				// FSUIPC failures are wrapped with CONNECTION_ERROR. The FlightSimulatorExceptions
				// thrown by the checks above are not caught here and pass through unchanged.
				throw new FlightSimulatorException("Error Connecting to Flight Simulator", ex, FlightSimulatorError.CONNECTION_ERROR);
			}
		}

		/// <summary>
		/// Stops the timer and closes the connection.
		/// </summary>
		public void Close()
		{
			// Stopping first prevents new ticks, but a tick that is already running still holds
			// the lock.
			timer.Stop();
			Int32 loopCount = 0;

			// Claims the lock with -1 so waiting setters throw and later ticks skip. After 5000
			// tries with a delay of at least 1 ms each, it gives up and closes anyway.
			while (Interlocked.CompareExchange(ref syncObject, -1, 0) != 0)
			{
				Task.Delay(1).Wait();
				loopCount++;
				if (loopCount >= 5000)
				{
					break;
				}
			}

			// Guarded because the lost-connection path calls Close when the link may already be
			// down.
			if (FSUIPCConnection.IsOpen)
				FSUIPCConnection.Close();

			logger.Log("Stopping Timer, Closing Connection", false);

			// An exporter failure is logged rather than thrown, so it does not stop Close.
			try
			{
				export.SaveLog();
			}
			catch (Exception ex)
			{
				logger.LogError(ex);
			}
		}

		/// <summary>
		/// Disposes the connector.
		/// </summary>
		public void Dispose()
		{
			// timer.Enabled is false after Close or a failed Open, so Close is not run twice.
			if (timer.Enabled)
				Close();

			// Removes each named offset group from the static FSUIPCConnection.
			FSUIPCConnection.DeleteGroup("~initial");
			FSUIPCConnection.DeleteGroup("~monitor");
			FSUIPCConnection.DeleteGroup("~ap");
			FSUIPCConnection.DeleteGroup("~settime");
			FSUIPCConnection.DeleteGroup("~displaytext");
			payload = null;
			stats = null;
			timer.Dispose();
		}

		/// <summary>
		/// Sets the autopilot.
		/// </summary>
		public void SetAutopilot(Boolean value)
		{
			// All three flags take the same value: 1 for on, 0 for off.
			ofSetAP.Value = value ? 1u : 0u;
			ofSetAT.Value = value ? 1u : 0u;
			ofSetATM.Value = value ? 1u : 0u;
			try
			{
				FSUIPCConnection.Process("~ap");
			}
			catch (FSUIPCException ex)
			{
				// The wrapped error is recorded in exceptionList and then rethrown to the caller.
				FlightSimulatorException exception = new FlightSimulatorException("Error occured setting Autopilot Value", ex, FlightSimulatorError.SET_AUTOPILOT_ERROR);
				exceptionList.Add(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Sets the flight sim date and time.
		/// </summary>
		public void SetDateTime(DateTime value)
		{
			// Waits while a poll or another setter holds the lock. Once Close has claimed it (-1)
			// there is no connection to write to.
			while (Interlocked.CompareExchange(ref syncObject, 2, 0) != 0)
			{
				if (syncObject == -1)
					throw new FlightSimulatorException("Not connected to the flight simulator", FlightSimulatorError.SET_TIMEDATE_ERROR);
				Task.Delay(10).Wait();
			}
			try
			{
				// Written while holding the lock, so it cannot interleave with a poll.
				FSUIPCConnection.UTCDateTime = value;
			}
			catch (FSUIPCException ex)
			{
				FlightSimulatorException exception = new FlightSimulatorException("Error occured setting DateTime Value", ex, FlightSimulatorError.SET_TIMEDATE_ERROR);
				exceptionList.Add(exception);
				throw exception;
			}
			finally
			{
				// Releases the lock on both success and failure.
				syncObject = 0;
			}
		}

		public void DisplayMessage(String message, Int16 duration)
		{
			// Both values are sent by the one Process call below.
			ofDisplayDuration.Value = duration;
			ofDisplayMessage.Value = message;
			try
			{
				FSUIPCConnection.Process("~displaytext");
			}
			catch (FSUIPCException ex)
			{
				FlightSimulatorException exception = new FlightSimulatorException("Error occured setting display text", ex, FlightSimulatorError.DISPLAY_TEXT_ERROR);
				exceptionList.Add(exception);
				throw exception;
			}
		}

		public void FillFuel()
		{
			// Same lock protocol as SetDateTime, because payload is shared with the RefreshData
			// call in the poll.
			while (Interlocked.CompareExchange(ref syncObject, 2, 0) != 0)
			{
				if (syncObject == -1)
					throw new FlightSimulatorException("Not connected to the flight simulator", FlightSimulatorError.SETTING_FUEL_ERROR);
				Task.Delay(10).Wait();
			}
			try
			{
				// Refreshes first so that IsPresent and the levels match the simulator. Only
				// present tanks are set to 100 percent before the changes are written.
				payload.RefreshData();
				foreach (FsFuelTank tank in payload.FuelTanks)
				{
					if (tank.IsPresent)
						tank.LevelPercentage = 100;
				}
				payload.WriteChanges();
			}
			catch (FSUIPCException ex)
			{
				FlightSimulatorException exception = new FlightSimulatorException("Error occured setting fuel level", ex, FlightSimulatorError.SETTING_FUEL_ERROR);
				exceptionList.Add(exception);
				throw exception;
			}
			finally
			{
				syncObject = 0;
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Poll durations in milliseconds, pushed at the end of each tick.
		/// </summary>
		readonly LimitedStack<Int64> timerIntervals;

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Stopwatch stopwatch = new Stopwatch();
			// Fixes the culture of the timer thread to en-US, e.g. so numbers formatted on this
			// thread use "." as the decimal separator.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

			// Runs only when the lock is free; otherwise this tick is skipped.
			if (Interlocked.CompareExchange(ref syncObject, 1, 0) == 0)
			{
				stopwatch.Start();
				try
				{
					FSData data = GetSimulatorData();
					SimulatorDataReceived?.Invoke(this, new SimEventArgs(data));

					// A successful poll ends the error run.
					if (errorOccured)
					{
						errorOccured = false;
						errorStarted = new DateTime();
					}
				}
				catch (FlightSimulatorException ex)
				{
					// On the first failure of a run, the error is recorded and reported once.
					if (!errorOccured)
					{
						errorOccured = true;
						errorStarted = DateTime.UtcNow;
						exceptionList.Add(ex);
						SimulatorError?.Invoke(this, new SimErrorArgs(ex));
					}
					else
					{
						// Later failures try to reopen a closed connection. Reopen errors are
						// ignored because the next tick tries again.
						try
						{
							if (!FSUIPCConnection.IsOpen)
								FSUIPCConnection.Open();
						}
						catch (Exception)
						{

						}

						// After 30 seconds of continuous failure, e.g. a first failure at time t
						// and a tick at t+30 s, the connection is closed and CONNECTION_LOST is
						// raised once.
						if (errorStarted <= DateTime.UtcNow.AddSeconds(-30) && !lostConnectionThrown)
						{
							// Released first so the Close call below can claim the lock instead of
							// waiting out its retry loop.
							syncObject = 0;
							Close();
							FlightSimulatorException exception = new FlightSimulatorException("Connection Lost", FlightSimulatorError.CONNECTION_LOST);
							SimulatorError?.Invoke(this, new SimErrorArgs(exception));
							lostConnectionThrown = true;
						}
						else
						{
							// Until then, subscribers get the last good snapshot again. It is null
							// if no poll has succeeded since this connector was created.
							SimulatorDataReceived?.Invoke(this, new SimEventArgs(lastDataSent));
						}
					}
				}
				catch (Exception ex)
				{
					// Any other exception stops polling. It is rethrown on a pool thread so it
					// surfaces as unhandled instead of being swallowed by System.Timers.Timer.
					timer.Stop();
					ThreadPool.QueueUserWorkItem(a => { throw new Exception("Exception in FS Timer", ex); });
				}

				stopwatch.Stop();
				// Failed ticks are timed as well, so they also affect the interval average.
				timerIntervals.Push(stopwatch.ElapsedMilliseconds);
				UpdateTimerInterval();
				// The lock is released last, after the interval update.
				syncObject = 0;
			}
		}

		private void UpdateTimerInterval()
		{
			// Adjusts nothing until more than 500 durations have been collected.
			if (timerIntervals.Count > 500)
			{
				Double average = Math.Round(timerIntervals.Average(), 0);
				// A rounded average between 30 and 150 ms is adopted only if it differs from the
				// interval by at least 5 ms. E.g. an average of 62.4 rounds to 62; with the
				// interval at 50 the difference is 12, so the interval becomes 62.
				if (average >= 30 && average <= 150 && Math.Abs(average - timer.Interval) >= 5)
				{
					logger.Log($"Polling interval changed to {average} ms");
					timer.Interval = average;
				}
			}
		}

		private FSData GetSimulatorData()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			DateTime dtUTC, dtLocal;

			// Any failure during the read is wrapped as PROCESSING_ERROR, which Timer_Elapsed
			// handles as an error run.
			try
			{
				// All offset values used below come from this one read.
				FSUIPCConnection.Process("~monitor");
				payload.RefreshData();
				dtUTC = FSUIPCConnection.UTCDateTime;
				dtLocal = FSUIPCConnection.LocalDateTime;
			}
			catch (Exception ex)
			{
				throw new FlightSimulatorException("An Error occured processing the data", ex, FlightSimulatorError.PROCESSING_ERROR);
			}


			// A new aircraft name reloads the config from the simulator path and air file, and
			// logs the aircraft and engine once per change.
			if (aircraftName != ofaircraftName.Value)
			{
				aircraftName = ofaircraftName.Value;
				aircraftConfig = new AircraftConfig(fsVersion.FlightSimulatorPath, ofairFile.Value);
				logger.Log("Aircraft : " + aircraftName);
				logger.Log("Engine : " + ofengineCount.Value.ToString() + " - " + ((EngineType)ofengineType.Value).ToString());
			}

			TimeofDay tod = GetTimeOfDay(fsVersion, oftod.Value, dtLocal);

			// The raw simulation rate is divided by 256 with integer division, so 512 gives 2 and
			// 384 gives 1.
			SimulatorData simulatorData = SimulatorDataBuilder.Initialize().AddSimulatorVersion(fsVersion)
				.AddFSUIPCVersion(fsuipcVersion, fsuipcVersionString, FSUIPCConnection.DLLVersion, FSUIPCConnection.IsConnectedToWideClient)
				.AddTimeData(dtUTC, dtLocal, tod, (Season)ofseason.Value)
				.AddSimulatorData(ofpaused.Value.IsTrue(), ofslew.Value.IsTrue(), !ofready.Value.IsTrue(), ofcrashed.Value.IsTrue(), Convert.ToInt16(ofsimulationRate.Value / 256), ofairportNameDisplay.Value)
				.Build();

			// Fixed-point scaling: ground altitude is divided by 256 and altitude by 2^32 to give
			// metres, ground speed by 65536 and vertical speed by 256 to give metres per second.
			// Heading, pitch and bank map a full 2^32 to 360 degrees, so a raw heading of 2^30
			// gives 90, and pitch is negated. The four engine values are summed into one pounds
			// mass. Autothrottle counts as engaged when either of its two flags is set.
			AircraftData aircraftData = AircraftDataBuilder.Initialize().AddConfig(aircraftConfig)
				.AddAircraft(ofaircraftName.Value, ofairFile.Value, ofairFileChange.Value, ofonGround.Value.IsTrue(), ofstallWarning.Value.IsTrue(), ofoverspeed.Value.IsTrue())
				.AddPosition(new Latitude(ofcurrentLatitude.Value),
							new Longitude(ofcurrentLongitude.Value),
							Altitude.FromMetres(ofcurrentGA.Value / 256d),
							Altitude.FromMetres(ofcurrentAltitude.Value / (65536d * 65536d)),
							Altitude.FromMetres(ofcurrentPressureAlt.Value))
				.AddSpeeds(Velocity.FromMetresPS(ofcurrentGS.Value / 65536d),
							(Velocity)(ofcurrentTAS.Value / 128d),
							(Velocity)(ofcurrentIAS.Value / 128d),
							(Velocity)(ofcurrentBPA.Value / 128d),
							Velocity.FromMetresPS(ofcurrentVS.Value / 256d),
							Velocity.FromMach(ofcurrentMach.Value / 20480d))
				.AddOrientation(ofcurrentHDG.Value * 360.0 / (65536.0 * 65536.0),
								ofcurrentMagVar.Value * 360.0 / 65536.0,
								-(ofcurrentPitch.Value * 360.0 / (65536.0 * 65536.0)),
								ofcurrentBank.Value * 360.0 / (65536.0 * 65536.0),
								ofGForce.Value / 625.0)
				.AddEngines(ofengineCount.Value, (EngineType)ofengineType.Value, Convert.ToBoolean(ofEng1Boost.Value), ofEng1BoostDur.Value)
				.AddWeights(Mass.FromKilograms(payload.FuelWeightKgs), Mass.FromKilograms(payload.GrossWeightKgs), Mass.FromPounds(ofe1ff.Value + ofe2ff.Value + ofe3ff.Value + ofe4ff.Value))
				.AddAutopilot(ofapAvail.Value.IsTrue(), ofMonitorAP.Value.IsTrue(), ofMonitorAT.Value.IsTrue() || ofMonitorATM.Value.IsTrue())
				.Build();

			// Cloud cover is divided by 8192 and rounded to whole oktas, e.g. raw 40960 gives 5
			// (BKN) and 65535 rounds to 8 (OVC). Turbulence is divided by 255, visibility by 100
			// to give statute miles, temperatures by 256, and pressure by 16 to give hectopascals.
			WeatherData weatherData = WeatherDataBuilder.Initialize().AddWinds(Velocity.FromMetresPS(ofwindSpeed.Value), ofwindDirection.Value, ofsurfaceTurbuluence.Value/255.0, (Velocity)ofsurfaceGusts.Value, Velocity.FromFPS(ofwindZcomponent.Value))
			.AddClouds(Convert.ToUInt16(ofcloudCover.Value / 8192.0), GetCloudOktaFromInt(Convert.ToUInt16(ofcloudCover.Value / 8192.0)), Altitude.FromMetres(ofcloudBase.Value), Distance.FromStatuteMiles(ofvisibility.Value/100.0), Altitude.FromMetres(ofcurrentGA.Value / 256.0))
			.AddTemperature((Temperature)(ofoat.Value/256.0), (Temperature)(ofdewPoint.Value / 256.0))
			.AddPressure(Pressure.FromHectopascals(ofpressure.Value / 16.0))
			.Build();

			FSData fsData = new FSData()
			{
				Aircraft = aircraftData,
				Simulator = simulatorData,
				Weather = weatherData,
				WatchDog = sw.ElapsedMilliseconds,
				DataDateTime = DateTime.UtcNow,
				SimConnector = this
			};

			// Kept for replay when later polls fail.
			lastDataSent = fsData;
			export.LogData(fsData);

			sw.Stop();

			// Logs only gatherings that take longer than one second.
			logger.LogIf(sw.ElapsedMilliseconds > 1000, $"FSUIPC Data Gathering took {sw.ElapsedMilliseconds} ms", false);

			return fsData;
		}

		/// <summary>
		/// Gets the ENUM value of cloud oktas as per int input.
		/// </summary>
		private CloudOkta GetCloudOktaFromInt(UInt16 oktas)
		{
			// Values above 8 fall to the default and read as SKC, like 0.
			switch (oktas)
			{
				case 0:
				default:
					return CloudOkta.SKC;
				case 1:
				case 2:
					return CloudOkta.FEW;
				case 3:
				case 4:
					return CloudOkta.SCT;
				case 5:
				case 6:
				case 7:
					return CloudOkta.BKN;
				case 8:
					return CloudOkta.OVC;
			}
		}

		/// <summary>
		/// Gets the time of day for FS2004 and FSX
		/// </summary>
		private TimeofDay GetTimeOfDay(IFlightSim fSVersion, Byte tod, DateTime dtLocal)
		{
			// Any unlisted byte becomes NIGHT.
			switch (tod)
			{
				case (Byte)TimeofDay.DAWN:
					return TimeofDay.DAWN;
				case (Byte)TimeofDay.DAY:
					return TimeofDay.DAY;
				case (Byte)TimeofDay.DUSK:
					// For FlightSimulator9, the DUSK value is split by local hour: hours 0 to 12
					// give DAWN and later hours give DUSK.
					if (fSVersion is FlightSimulator9)
					{
						if (dtLocal.Hour <= 12)
							return TimeofDay.DAWN;
						else
							return TimeofDay.DUSK;
					}
					return TimeofDay.DUSK;
				case (Byte)TimeofDay.NIGHT:
				default:
					return TimeofDay.NIGHT;
			}
		}

		#endregion Private Methods
	}
}
