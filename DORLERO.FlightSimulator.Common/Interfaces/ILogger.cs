/*
 * Logging contract. When memberName is omitted, the compiler fills it with the calling member's
 * name. The LogIf overloads take the condition either as a value or as a delegate the caller need
 * not evaluate first.
 */
using System;
using System.Runtime.CompilerServices;

namespace DORLERO.FlightSimulator.Common.Interfaces
{
  public interface ILogger
  {
    bool Verbose { get; set; }

    void Log(string message, bool info = false, [CallerMemberName] string memberName = null);
    void LogIf(bool condition, string message, bool info = false, [CallerMemberName] string memberName = null);
    void LogIf(Func<bool> conditionFunction, string message, bool info = false, [CallerMemberName] string memberName = null);
    void LogError(Exception exception, [CallerMemberName] string memberName = null);
  }

}
