/*
 * Exception type for connector failures. It stamps each instance with its UTC creation time and
 * can carry a FlightSimulatorError code.
 */
namespace DORLERO.FlightSimulator.Common.Connector
{
	using DORLERO.FlightSimulator.Common.Data;
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class FlightSimulatorException : Exception
	{
		public DateTime ExceptionTime { get; }

		/// <summary>
		/// Stays at the enum default when a constructor without an error argument is used.
		/// </summary>
		public FlightSimulatorError Error { get; }

		#region Constructor

		public FlightSimulatorException()
		{
			// Each constructor sets the time itself, so it records when the exception was created,
			// not when it was thrown.
			ExceptionTime = DateTime.UtcNow;
		}

		public FlightSimulatorException(String message) : base(message)
		{
			ExceptionTime = DateTime.UtcNow;
		}

		public FlightSimulatorException(String message, Exception inner) : base(message, inner)
		{
			ExceptionTime = DateTime.UtcNow;
		}

		public FlightSimulatorException(String message, FlightSimulatorError error) : base(message)
		{
			ExceptionTime = DateTime.UtcNow;
			Error = error;
		}

		public FlightSimulatorException(String message, Exception inner, FlightSimulatorError error) : base(message, inner)
		{
			ExceptionTime = DateTime.UtcNow;
			Error = error;
		}

		protected FlightSimulatorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }

		#endregion Constructor
	}
}
