using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a longitude.
    /// </summary>
    /// <remarks>Supports various internal values such as microdegrees etc</remarks>
    public struct Longitude : IEquatable<Longitude>
    {
        #region Constants
        /// <summary>
        /// Fixes up values that go out of range
        /// </summary>
        const double MaxValue = +180;
        const double MinValue = -180;
        #endregion

        /// <summary>
        /// Stored in decimal degrees, with negative values shown as W.
        /// </summary>
        double @long;

        /// <summary>
        /// 
        /// </summary>
        public int Degree => (int)Math.Truncate(DecimalDegrees);

        /// <summary>
        /// 
        /// </summary>
        public int Minute => (int)Math.Truncate(DecimalMinutes);

        /// <summary>
        /// 
        /// </summary>
        public int Second => (int)Math.Truncate(DecimalSeconds);

        /// <summary>
        /// 
        /// </summary>
        public double DecimalDegrees => @long;

        /// <summary>
        /// 
        /// </summary>
        public double DecimalMinutes => (this.DecimalDegrees - Math.Truncate(this.DecimalDegrees)) * 60.0;

        /// <summary>
        /// 
        /// </summary>
        public double DecimalSeconds => (this.DecimalMinutes - Math.Truncate(this.DecimalMinutes)) * 60;

        /// <summary>
        /// 
        /// </summary>
        public double RadiansDegrees => @long * (Math.PI / 180);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fsUnits"></param>
        public Longitude(long fsUnits) : this(fsUnits * 360.0 / (65536.0 * 65536.0 * 65536.0 * 65536.0))
        {
        }

        /// <summary>
        /// FSFile fsUnits
        /// </summary>
        /// <param name="fsUnits"></param>
        public Longitude(int fsUnits) : this(fsUnits * 360.0 / 10001750)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="degrees"></param>
        /// <param name="decimalMinutes"></param>
        public Longitude(int degrees, double decimalMinutes) : this(degrees + decimalMinutes / 60.0)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="degrees"></param>
        /// <param name="minutes"></param>
        /// <param name="decimalSeconds"></param>
        public Longitude(int degrees, int minutes, double decimalSeconds) : this(degrees + minutes / 60.0 + decimalSeconds / 3600.0)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="decimalDegrees"></param>
        public Longitude(double decimalDegrees)
        {
            // NaN fails both comparisons and passes through the loop unchanged.
            @long = decimalDegrees;
            while (@long > MaxValue || @long < MinValue)
            {
                if (@long > MaxValue) @long -= 360;
                if (@long < MinValue) @long += 360;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="decimalDegrees"></param>
        /// <returns></returns>
        public static implicit operator Longitude(double decimalDegrees) => new Longitude(decimalDegrees);

        /// <summary>
        /// Human readable format using E/W hemisphere indicator
        /// </summary>
        /// <returns></returns>
        public override string ToString() => ToString(true, "s", 3);

        /// <summary>
        /// More advanced human readable option outlined in 
        /// <see href="http://www.geocachingtoolbox.com/index.php?page=coordinatesFormats&amp;lang=de"> Geocoding Toolbox </see>
        /// </summary>
        /// <param name="hemisphereAsText"></param>
        /// <param name="detailLevel"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public string ToString(bool hemisphereAsText, string detailLevel, short decimalPlaces)
        {
            string result = string.Empty;

            // Zero, including -0.0, prints as E, since only values below zero count as west.
            if (hemisphereAsText) result += @long < 0 ? "W" : "E";
            else result += (@long < 0 ? "-" : "");

            // Degrees are padded to three digits here instead of two as for latitude. For example,
            // -0.1275 with "s" and 3 places gives W000° 07' 39.000". Matching ignores case, a null
            // detailLevel throws, and any level other than "s" or "m" gives decimal degrees
            // followed by *.
            if (detailLevel.ToLower() == "s")
                result += $"{Math.Abs(this.Degree):000}° {Math.Abs(this.Minute):00}' {Math.Abs(this.DecimalSeconds).ToString("00" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}\"";
            else if (detailLevel.ToLower() == "m")
                result += $"{Math.Abs(this.Degree):000}° {Math.Abs(this.DecimalMinutes).ToString("00" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}'";
            else
                result += $"{Math.Abs(this.DecimalDegrees).ToString("000" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}*";

            // Each component keeps the sign after truncation, so Math.Abs is applied and the sign
            // comes only from the prefix.
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Longitude left, Longitude right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Longitude left, Longitude right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is Longitude && Equals((Longitude)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => @long.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Longitude other) => @long == other.@long;
    }
}
