/*
 * Turns a finished flight's MonitorData into the plain-text validation report. The report covers
 * the program, simulator and FSUIPC versions, the aircraft and its air-file hash, departure and
 * arrival, times, distance, maxima, overspeed and inverted spells, the autopilot rule, baton
 * errors and status. Monitor.EndFlight calls Build and sends the text together with the image.
 * StatusText is shared with ImageBuilder so that both show the same words.
 */
using System;
using System.Text;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Data;
using EW.Duenna.Enums;

namespace EW.Duenna.Builders
{
    /// <summary>
    /// Writes the validation text of a finished flight. The line @TRACKINGDATA@ is left for the
    /// online tracker to fill in.
    /// </summary>
    public class TextBuilder
    {
        private TextBuilder()
        {
        }

        public static TextBuilder CreateBuilder() => new TextBuilder();

        public string Build(MonitorData data, Version applicationVersion)
        {
            var text = new StringBuilder();
            text.AppendLine("FS Duenna Flight Validation");
            text.AppendLine(new string('=', 60));
            text.AppendLine($"Program Version :    {applicationVersion}");
            text.AppendLine($"Flight Simulator :   {data.FlightSimulator}");
            text.AppendLine($"FSUIPC Version :     {data.FSUIPCConnected}");
            text.AppendLine();
            text.AppendLine($"Aircraft :           {data.AircraftName}");
            text.AppendLine($"Air File :           {data.AircraftAirFile}");
            text.AppendLine($"Air File Hash :      {data.AircraftAirFileHash}");
            text.AppendLine();
            text.AppendLine($"Departure :          {AirportText(data.DepartureAirport)}");
            text.AppendLine($"Arrival :            {AirportText(data.ArrivalAirport)}");
            text.AppendLine($"Arrival Position :   {data.Position.ToString(true, "s", 1)}");
            text.AppendLine($"Baton Grabbed :      {data.BatonGrabbed.ToLongString()} UTC");
            text.AppendLine($"Baton Dropped :      {data.BatonDropped.ToLongString()} UTC");
            // Durations print as hours:minutes:seconds through a TimeSpan custom format, so 1 h 5
            // min 9 s prints as 01:05:09; the colons are escaped because they are literals in that
            // format.
            text.AppendLine($"Duration :           {data.BatonDuration:hh\\:mm\\:ss}");
            text.AppendLine($"Distance :           {data.BatonDistance.TotalNauticalMiles:N1} nm");
            text.AppendLine();
            text.AppendLine($"Max Ground Speed :   {data.MaxGroundSpeed.TotalKnots:N0} kts");
            text.AppendLine($"Max IAS :            {data.MaxIndicatedAirSpeed.TotalKnots:N0} kts");
            text.AppendLine($"Max Altitude :       {data.MaxAltitude.TotalFeet:N0} ft");
            // Mach gets two decimals after an M, so 0.8 prints as M0.80.
            text.AppendLine($"Max Mach :           M{data.MaxMach.TotalMACH:0.00}");
            // The number of separate spells, then their total time as minutes:seconds, for example
            // "2 Times: 01:30".
            text.AppendLine($"Overspeed :          {data.NumOverspeed} Times: {data.OverSpeed:mm\\:ss}");
            text.AppendLine($"Inverted :           {data.NumInverted} Times: {data.Inverted:mm\\:ss}");
            // Shows the setting recorded at the take, not whether the autopilot was actually used.
            text.AppendLine($"Autopilot :          {(data.AutopilotDisabled ? "DISABLED" : "ALLOWED")}");
            text.AppendLine();
            text.AppendLine($"Baton Errors :       {data.NumBatonErrors}");
            // Each message is indented two spaces and its later lines four. "SLEW MODE
            // ACTIVE\r\nSlew mode must be off" therefore prints as two lines, the second one
            // deeper. This only works where Environment.NewLine is \r\n, as on Windows.
            foreach (var message in data.Messages)
                text.AppendLine("  " + message.Replace(Environment.NewLine, Environment.NewLine + "    "));
            text.AppendLine();
            text.AppendLine($"Flight Status :      {StatusText(data.FlightStatus)}");
            text.AppendLine("@TRACKINGDATA@");
            return text.ToString();
        }

        /// <summary>
        /// A finished flight's status in the words of the main window.
        /// </summary>
        internal static string StatusText(FlightStatus status)
        {
            switch (status)
            {
                case FlightStatus.WithinBatonCriteria:
                    return "FLIGHT VALID";
                case FlightStatus.PossibleViolation:
                    return "POSSIBLE VIOLATION";
                case FlightStatus.NotValidFlight:
                    return "FLIGHT INVALID";
                case FlightStatus.Crashed:
                    return "FLIGHT CRASHED";
                case FlightStatus.Aborted:
                    return "FLIGHT ABORTED";
                // Disconnected, or any value without a case of its own, reads NOT CONNECTED.
                default:
                    return "NOT CONNECTED";
            }
        }

        /// <summary>
        /// City and Country are printed even when empty, as they are for Airport.NullAirport.
        /// </summary>
        private static string AirportText(Airport airport) =>
            $"{airport.ICAO} ({airport.AirportName}), {airport.City}, {airport.Country}";
    }
}
