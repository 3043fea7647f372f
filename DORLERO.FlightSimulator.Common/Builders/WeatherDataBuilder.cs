/*
 * Fills a WeatherData in the order winds, clouds, temperature, pressure, as fixed by each method's
 * return type. The methods are declared in a different order from the one callers must follow.
 * Initialize returns the builder as IExpectWeatherWinds, all steps write into one WeatherData
 * created in the private constructor, and Build returns it.
 */
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Builders
{
  using Data;
  using Enums;
  using Interface;
  using Units;
  class WeatherDataBuilder : IExpectWeatherWinds, IExpectWeatherClouds, IExpectWeatherTemperature, IExpectWeatherPressure, IWeatherDataBuilder
  {
    private WeatherData weather;
    private WeatherDataBuilder()
    {
      weather = new WeatherData();
    }
    public static IExpectWeatherWinds Initialize()
    {
      return new WeatherDataBuilder();
    }

    /// <summary>
    /// The raw cloudCover number is stored alongside its okta category; groundAlt is kept on the
    /// weather record itself.
    /// </summary>
    public IExpectWeatherTemperature AddClouds(uint cloudCover, CloudOkta okta, Altitude cloudbase, Distance visibility, Altitude groundAlt)
    {
      weather.CloudCover = cloudCover;
      weather.CloudCoverOkta = okta;
      weather.CloudBase = cloudbase;
      weather.Visibility = visibility;
      weather.GroundAlt = groundAlt;
      return this;
    }

    public IWeatherDataBuilder AddPressure(Pressure pressure)
    {
      weather.CurrentPressure = pressure;
      return this;
    }

    public IExpectWeatherPressure AddTemperature(Temperature oat, Temperature dewpoint)
    {
      weather.OAT = oat;
      weather.DewPoint = dewpoint;
      return this;
    }

    public IExpectWeatherClouds AddWinds(Velocity windSpeed, double windDirection, double sfcTurb, Velocity sfcGusts, Velocity headwind)
    {
      weather.WindSpeed = windSpeed;
      weather.WindDirection = windDirection;
      weather.SurfaceTurbulence = sfcTurb;
      weather.SurfaceGusts = sfcGusts;
      weather.Headwind = headwind;
      return this;
    }

    public WeatherData Build()
    {
      return weather;
    }

  }
}
