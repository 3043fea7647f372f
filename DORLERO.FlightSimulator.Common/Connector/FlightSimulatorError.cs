/*
 * Error kinds a simulator connector can report; the default value is CONNECTION_LOST.
 */
namespace DORLERO.FlightSimulator.Common.Connector
{
  public enum FlightSimulatorError { CONNECTION_LOST, PROCESSING_ERROR, SETTING_FUEL_ERROR, DISPLAY_TEXT_ERROR, SET_TIMEDATE_ERROR, SET_AUTOPILOT_ERROR, CONNECTION_ERROR }
}
