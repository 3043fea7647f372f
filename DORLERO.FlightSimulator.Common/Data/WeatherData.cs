/*
 * Weather at the aircraft on each tick, held in unit types so that readers choose the unit.
 * FSExport writes WindSpeed in knots, WindDirection, OAT in Celsius and CurrentPressure in
 * hectopascals.
 */
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Data
{
  public class WeatherData
  {
    public Velocity WindSpeed { get; set; }
    public double WindDirection { get; set; }
    public double SurfaceTurbulence { get; set; }
    public Velocity SurfaceGusts { get; set; }
    public Velocity Headwind { get; set; }
    public uint CloudCover { get; set; }
    public CloudOkta CloudCoverOkta { get; set; }
    public Altitude CloudBase { get; set; }
    public Distance Visibility { get; set; }
    public Altitude GroundAlt { get; set; }
    public Temperature OAT { get; set; }
    public Temperature DewPoint { get; set; }
    public Pressure CurrentPressure { get; set; }
  }
}
