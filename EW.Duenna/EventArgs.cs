/*
 * Event data that the Monitor raises. MonitorEventArgs carries data.Copy() from each tick;
 * ValidationEventArgs carries the report and picture of an ended flight.
 */
using System;
using System.Drawing;

namespace EW.Duenna
{
    public class MonitorEventArgs : EventArgs
    {
        public MonitorData Data { get; }

        public MonitorEventArgs(MonitorData data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// The validation of a finished flight.
    /// </summary>
    public class ValidationEventArgs : EventArgs
    {
        public string ValidationText { get; }
        public Image ValidationImage { get; }

        /// <summary>
        /// Either argument may be null when building it failed; Monitor logs the error and still
        /// raises the event.
        /// </summary>
        public ValidationEventArgs(string validationText, Image validationImage)
        {
            ValidationText = validationText;
            ValidationImage = validationImage;
        }
    }
}
