using System;
using DORLERO.FlightSimulator.Common.Interfaces;
using EW.Duenna.Builders;

namespace EW.Duenna
{
    /// <summary>
    /// What a monitor works with: the simulator connector, the airport finder and the builders of
    /// the validation text and image.
    /// </summary>
    public class MonitorConfiguration
    {
        public IFlightSimConnector FlightSim { get; set; }
        public DORLERO.FlightSimulator.AirportFinder.AirportFinder AirportFinder { get; set; }
        public Version ApplicationVersion { get; set; }
        public TextBuilder TextBuilder { get; set; }
        public ImageBuilder ImageBuilder { get; set; }
    }
}
