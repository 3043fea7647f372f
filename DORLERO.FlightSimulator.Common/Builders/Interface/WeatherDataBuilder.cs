/*
 * Step interfaces for the weather builder, fixing the order winds, clouds, temperature, pressure.
 * Each interface offers a single method returning the next one, and Build is reachable only
 * through IWeatherDataBuilder after AddPressure.
 */
using System;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common.Builders.Interface
{
  interface IExpectWeatherWinds
	{
    IExpectWeatherClouds AddWinds(Velocity windSpeed, double windDirection, double sfcTurb, Velocity sfcGusts, Velocity headwind);
  }
  interface IExpectWeatherClouds
  {
    IExpectWeatherTemperature AddClouds(UInt32 cloudCover, CloudOkta okta, Altitude cloudbase, Distance visibility, Altitude groundAlt);
  }
  interface IExpectWeatherTemperature
  {
    IExpectWeatherPressure AddTemperature(Temperature oat, Temperature dewpoint);
  }
  interface IExpectWeatherPressure
  {
    IWeatherDataBuilder AddPressure(Pressure pressure);
  }
  interface IWeatherDataBuilder
  {
    WeatherData Build();
  }

}
