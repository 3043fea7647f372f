/*
 * The contract a window uses to drive Monitor: events for every tick, for each ended flight and
 * for an automatic take, plus the pilot's commands.
 */
using System;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace EW.Duenna.Interfaces
{
    /// <summary>
    /// Watches a flight in the simulator and validates it against the baton rules.
    /// </summary>
    public interface IMonitor
    {
        event EventHandler<MonitorEventArgs> DataReceived;
        event EventHandler<ValidationEventArgs> ValidationReceived;
        event EventHandler AutoBatonDisarmed;

        void AddTracker(ITracker tracker);
        /// <summary>
        /// In Monitor, methods added here run each time the baton is taken, before the trackers are
        /// told.
        /// </summary>
        void AddDelegate(Action delegateMethod);
        void AttachLogger(ILogger logger);
        void Start();
        void Stop();
        void TakeBaton();
        void DropBaton();
        void ResetBaton();
        void SetAutoBaton(bool autobaton);
        void SetDisableAutopilot(bool disable);
        void SyncDateTime();
        void TopUpFuel();
    }
}
