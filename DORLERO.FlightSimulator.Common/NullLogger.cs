using System;
using System.Runtime.CompilerServices;

using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common
{
    /// <summary>
    /// Defines a Logger that swallows all log entries
    /// </summary>
    /// 
    /// <remarks>
    /// When there is insufficient information passed into a method
    /// that requires an ILogger interface, this class can be used
    /// to log entries that otherwise would have been parsed and
    /// output a no significant loss of performance since no entries
    /// are passed to any listeners.
    /// </remarks>
    /// <see cref="DORLERO.FlightSimulator.Common.Interfaces.ILogger"/>
    public class NullLogger : ILogger
    {
        /// <summary>
        /// Private instance of this class
        /// </summary>
        /// <value></value>
        private static readonly Lazy<NullLogger> instance = new Lazy<NullLogger>(() => new NullLogger());

        /// <summary>
        /// Public property for access to the private class
        /// </summary>
        /// <value></value>
        public static NullLogger Instance { get { return instance.Value; } }

        /// <summary>
        /// Flag whether all entries should be logged, or only errors
        /// 
        /// <remarks>
        /// <c>true</c> indicates that all entries should be logged,
        /// <c>false</c> indicates that only errors should be logged. This is
        /// also the auto-default flag.
        /// </remarks>
        /// </summary>
        /// <value></value>
        public bool Verbose { get; set; }

        /// <summary>
        /// Log an entry with a message that the calling member can be identified by
        /// </summary>
        /// <param name="message">A message giving further information about the entry's purpose</param>
        /// <param name="info">Flag whether the entry is informational</param>
        /// <param name="memberName">Name of the member calling this method</param>
        /// <see cref="DORLERO.FlightSimulator.Common.Interfaces.ILogger.Log(string, bool, string)"/>
        /// 
        /// <remarks>This type of logging is useful for tracking changes in state, etc</remarks>
        public void Log(string message, bool info = false, [CallerMemberName]string memberName = null)
        {
            // Do nothing
        }

        /// <summary>
        /// Logs an entry if the condition provided is met
        /// </summary>
        /// <param name="condition">A condition to test if the entry is to be submitted</param>
        /// <param name="message">A message giving further information about the entry's purpose</param>
        /// <param name="info">Flag whether the entry is informational</param>
        /// <param name="memberName">Name of the member calling this method</param>
        /// <see cref="DORLERO.FlightSimulator.Common.Interfaces.ILogger.LogIf(bool, string, bool, string)"/>
        public void LogIf(bool condition, string message, bool info = false, [CallerMemberName]string memberName = null)
        {
            // Do nothing
        }

        /// <summary>
        /// Logs an entry if a conditional delegate returns true
        /// </summary>
        /// <param name="conditionFunction">A function to be run that must return a Boolean</param>
        /// <param name="message">A message giving further information about the entry's purpose</param>
        /// <param name="info">Flag whether the entry is informational</param>
        /// <param name="memberName">Name of the member calling this method</param>
        /// <see cref="DORLERO.FlightSimulator.Common.Interfaces.ILogger.LogIf(Func&lt;bool&gt;, string, bool, string)"/>
        public void LogIf(Func<bool> conditionFunction, string message, bool info = false, [CallerMemberName]string memberName = null)
        {
            // Do nothing
        }

        /// <summary>
        /// Log an entry with an exception attached
        /// </summary>
        /// <param name="exception">An exception that was caught</param>
        /// <param name="memberName">Name of the member calling this method</param>
        /// <remarks>This is just a special form of an informational log with an exception</remarks>
        /// <see cref="DORLERO.FlightSimulator.Common.Interfaces.ILogger.LogError(Exception, string)"/>
        public void LogError(Exception exception, [CallerMemberName]string memberName = null)
        {
            // Do nothing
        }
    }
}
