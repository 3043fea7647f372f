/*
 * Event argument types that carry either a polled or replayed FSData snapshot, or the
 * FlightSimulatorException that describes a failure.
 */
namespace DORLERO.FlightSimulator.Common.Connector
{
	using DORLERO.FlightSimulator.Common.Data;

	public class SimEventArgs : System.EventArgs
	{
		public FSData Data { get; }

		public SimEventArgs(FSData data)
		{
			Data = data;
		}
	}

	public class SimErrorArgs : System.EventArgs
	{
		public FlightSimulatorException Exception { get; }

		public SimErrorArgs(FlightSimulatorException ex)
		{
			Exception = ex;
		}
	}
}
