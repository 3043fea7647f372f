/*
 * Appends timestamped lines to a daily log file, creating the folder in the constructor if it is
 * missing. Each public entry point prefixes the caller's member name and passes the text to the
 * private Log, which writes a banner on first use and catches any write failure. Messages flagged
 * info are written only while Verbose is true; other messages are written whatever Verbose holds.
 */
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Interfaces;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Duenna.WPF.Services
{
    internal class DuennaLogger : ILogger
    {
        private string logFile;
        private bool started;

        public bool Verbose { get; set; }

        public DuennaLogger(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The name comes from the UTC date at construction and is never recomputed, so logging
            // after UTC midnight still goes to the file of the day the logger was created.
            logFile = Path.Combine(path, $"duenna_{DateTime.UtcNow:yyyyMMdd}.log");
        }

        public void Log(string message, bool info = false, [CallerMemberName] string memberName = null)
        {
            // Reduces to !info || Verbose: non-info messages always pass, and info messages need
            // Verbose.
            if (!info || (info && Verbose))
            {
                Log($"{memberName} : {message}");
            }
        }

        public void LogError(Exception exception, [CallerMemberName] string memberName = null)
        {
            var stringBuilder = new StringBuilder();
            // The first line names the outer exception type and any inner type; messages and stack
            // traces follow, with each trace line indented by replacing every newline (one tab for
            // outer, two for inner).
            stringBuilder.Append($"{memberName} : Exception - [{exception.GetType().Name}]");

            if (exception.InnerException != null)
            {
                stringBuilder.Append($" - Inner Exception - [{exception.InnerException.GetType().Name}]");
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine($"\tException Message : {exception.Message}");

            if (exception.InnerException != null)
            {
                stringBuilder.AppendLine($"\tInner Exception Message : {exception.InnerException.Message}");
            }

            if (exception.StackTrace != null)
            {
                stringBuilder.AppendLine("----- Exception Stack Trace -----");
                stringBuilder.AppendLine($"\t{exception.StackTrace.Replace(Environment.NewLine, Environment.NewLine + "\t")}");
            }

            if (exception.InnerException != null && exception.InnerException.StackTrace != null)
            {
                stringBuilder.AppendLine("----- Inner Exception Stack Trace -----");
                stringBuilder.AppendLine($"\t\t{exception.InnerException.StackTrace.Replace(Environment.NewLine, Environment.NewLine + "\t\t")}");
            }

            // A 60-dash rule closes the entry; because the text has newlines, the private Log also
            // adds a blank line after it.
            stringBuilder.AppendLine(new string('-', 60));
            Log(stringBuilder.ToString());
        }

        public void LogIf(bool condition, string message, bool info = false, [CallerMemberName] string memberName = null)
        {
            if (!condition)
            {
                return;
            }

            if (!info || (info && Verbose))
            {
                Log($"{memberName} : {message}");
            }
        }

        public void LogIf(Func<bool> conditionFunction, string message, bool info = false, [CallerMemberName] string memberName = null)
        {
            // The delegate runs before the info/Verbose check, so it is evaluated even for info
            // messages that end up suppressed.
            if (!conditionFunction())
            {
                return;
            }

            if (!info || (info && Verbose))
            {
                Log($"{memberName} : {message}");
            }
        }

        private void Log(string message)
        {
            // Any exception while writing is caught and dropped, so a failed write is not passed
            // on to the caller.
            try
            {
                // started becomes true only after StartLog has written the banner; if the banner
                // write throws, the next call tries the banner again.
                if (!started)
                {
                    StartLog();
                }

                File.AppendAllText($"{logFile}", $"{DateTime.UtcNow.ToLongString()} : {message}{Environment.NewLine}");
                // Multi-line messages, such as exception entries, get an extra blank line to keep
                // them apart.
                if (message.Contains(Environment.NewLine))
                {
                    File.AppendAllText(logFile, $"{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the banner with the assembly version, the UTC time and a verbose marker if
        /// Verbose is on at that moment; calling it directly writes another banner.
        /// </summary>
        public void StartLog()
        {
            File.AppendAllText(logFile, $"********* FS Duenna Version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} by Sam Carter *********{Environment.NewLine}");
            File.AppendAllText(logFile, $"********* {DateTime.UtcNow.ToLongString()}{Environment.NewLine}");

            if (Verbose)
            {
                File.AppendAllText(logFile, $"********* VERBOSE ACTIVE{Environment.NewLine}");
            }

            started = true;
        }
    }
}
