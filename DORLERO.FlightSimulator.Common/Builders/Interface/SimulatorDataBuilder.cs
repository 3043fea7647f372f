/*
 * Step interfaces for the simulator builder, fixing the order: simulator version, FSUIPC version
 * details, time data, then state flags. Each Add returns the next step's interface, and only
 * ISimulatorDataBuilder exposes Build.
 */
using System;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Data;

namespace DORLERO.FlightSimulator.Common.Builders.Interface
{
  interface IExpectSimulatorVersion
  {
    IExpectFSUIPCVersion AddSimulatorVersion(IFlightSim version);
  }
  interface IExpectFSUIPCVersion
  {
    IExpectSimulatorTimeData AddFSUIPCVersion(Version fsuipcVersion, string fsuipcVersionString, Version dLLVersion, bool isConnectedToWideClient);
  }
  interface IExpectSimulatorTimeData
  {
    IExpectSimulatorData AddTimeData(DateTime dtZulu, DateTime dtLocal, TimeofDay tod, Season season);
  }
  interface IExpectSimulatorData
  {
    ISimulatorDataBuilder AddSimulatorData(bool paused, bool slew, bool ready, bool crashed, Int16 simrate, byte namedisplay);
  }
  /// <summary>
  /// Only AddSimulatorData leads to this interface.
  /// </summary>
  interface ISimulatorDataBuilder
  {
    SimulatorData Build();
  }

}
