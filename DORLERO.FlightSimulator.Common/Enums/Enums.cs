/*
 * Shared enumerations. Each starts at zero with its first member, so the default values are DAWN,
 * N, WINTER, SKC, UNKNOWN and PISTON.
 */
namespace DORLERO.FlightSimulator.Common.Enums
{
  public enum TimeofDay { DAWN, DAY, DUSK, NIGHT }
  public enum Cardinal { N, NNE, NE, ENE, E, ESE, SE, SSE, S, SSW, SW, WSW, W, WNW, NW, NNW }
  public enum Season { WINTER, SPRING, SUMMER, FALL }
  public enum CloudOkta { SKC, FEW, SCT, BKN, OVC }
  public enum FlightSimVersion { UNKNOWN, FS9, FSX, FSX_SE, P3Dv1, P3Dv2, P3Dv3, P3Dv4 }
  public enum EngineType { PISTON, JET, SAILPLANE, HELO, ROCKET, TURBOPROP }
}
