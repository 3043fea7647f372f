using System.Threading.Tasks;
using DORLERO.FlightSimulator.Common.Data;
using EW.Duenna.Enums;

namespace EW.Duenna.Interfaces
{
    /// <summary>
    /// An online tracker told of a flight's start, its points and its end.
    /// </summary>
    public interface ITracker
    {
        Task<string> StartTrackingAsync(FSData data, Airport closest);
        Task SendTrackingPointAsync(FSData data);
        Task StopTrackingAsync(FSData data, Airport closest, FlightStatus status);
    }
}
