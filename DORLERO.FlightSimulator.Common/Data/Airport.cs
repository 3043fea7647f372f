/*
 * An airport found near the aircraft, used as a flight's departure, arrival and closest airport
 * and printed by the text and image builders.
 */
using System;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Data
{
  public class Airport
  {
    /// <summary>
    /// Built on first use and then shared by all callers. Its strings are empty, so the builders
    /// print nothing for it instead of failing, while Position and Altitude keep their defaults.
    /// </summary>
    private static readonly Lazy<Airport> nullAirport = new Lazy<Airport>(() => new Airport
    {
      AirportName = string.Empty,
      City = string.Empty,
      State = string.Empty,
      Country = string.Empty,
      ICAO = string.Empty
    });

    /// <summary>
    /// Returned when no airport can be found.
    /// </summary>
    public static Airport NullAirport => nullAirport.Value;

    public string AirportName { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Country { get; set; }
    public string ICAO { get; set; }
    public GeoPosition Position { get; set; }
    public Altitude Altitude { get; set; }
  }
}
