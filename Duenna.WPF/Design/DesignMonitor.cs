/*
 * IMonitor implementation for the designer. Every method returns at once without doing anything,
 * and no member raises DataReceived, ValidationReceived or AutoBatonDisarmed. Views bound to it
 * therefore show only their initial state. Adding trackers, loggers or delegates through it has no
 * effect, and nothing it is given is stored.
 */
using System;
using EW.Duenna;
using EW.Duenna.Interfaces;
using DORLERO.FlightSimulator.Common.Interfaces;
namespace Duenna.WPF.Design
{
    public class DesignMonitor : IMonitor
    {
        public event EventHandler<MonitorEventArgs> DataReceived;
        public event EventHandler<ValidationEventArgs> ValidationReceived;
        public event EventHandler AutoBatonDisarmed;

        public void AddTracker(ITracker tracker)
        {
        }

        public void DropBaton()
        {
        }

        public void ResetBaton()
        {
        }

        public void SetAutoBaton(bool autobaton)
        {
        }

        public void SetDisableAutopilot(bool disable)
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void SyncDateTime()
        {
        }

        public void TakeBaton()
        {
        }

        public void TopUpFuel()
        {
        }

        public void AttachLogger(ILogger logger)
        {
        }

        public void AddDelegate(Action delegateMethod)
        {
        }
    }
}
