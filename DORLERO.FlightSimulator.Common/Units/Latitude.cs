using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a latitude.
    /// </summary>
    /// <remarks>Supports various internal values such as microdegrees etc</remarks>
    /// <see href="http://www.geocachingtoolbox.com/index.php?page=coordinatesFormats&amp;lang=de"/>
    public struct Latitude : IEquatable<Latitude>
    {
        #region Constants
        /// <summary>
        /// Fixes up values that go out of range
        /// </summary>
        const double MaxValue = +90.0;
        const double MinValue = -90.0;
        #endregion

        /// <summary>
        /// Stored in decimal degrees, with negative values shown as south.
        /// </summary>
        double lat;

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
        public double DecimalDegrees => lat;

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
        public double RadiansDegrees => lat * Math.PI / 180;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fsUnits"></param>
        public Latitude(long fsUnits) : this(fsUnits * 90.0 / (10001750.0 * 65536.0 * 65536.0))
        {
        }

        /// <summary>
        /// Fsuipc utility offset conversion
        /// </summary>
        /// <param name="fsUnits"></param>
        public Latitude(int fsUnits) : this(fsUnits * 90.0 / 10001750)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="degrees"></param>
        /// <param name="decimalMinutes"></param>
        public Latitude(int degrees, double decimalMinutes) : this(degrees + decimalMinutes / 60.0)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="degrees"></param>
        /// <param name="minutes"></param>
        /// <param name="decimalSeconds"></param>
        public Latitude(int degrees, int minutes, double decimalSeconds) : this(degrees + minutes / 60.0 + decimalSeconds / 3600.0)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="decimalDegrees"></param>
        public Latitude(double decimalDegrees)
        {
            // Values past a pole are reflected back: 100 becomes 80 and -100 becomes -80. The loop
            // repeats for larger inputs, so 400 goes to -220 and then to 40. NaN fails both
            // comparisons and is kept as it is.
            lat = decimalDegrees;

            while (lat > MaxValue || lat < MinValue)
            {
                if (lat > MaxValue) lat = 180 - lat;
                if (lat < MinValue) lat = -180 - lat;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="decimalDegrees"></param>
        /// <returns></returns>
        public static implicit operator Latitude(double decimalDegrees) => new Latitude(decimalDegrees);

        /// <summary>
        /// Human readable format using N/S hemisphere indicator
        /// </summary>
        /// <returns></returns>
        public override string ToString() => ToString(true, "s", 3);

        /// <summary>
        /// More advanced human readable option outlined in 
        /// <see href="http://www.geocachingtoolbox.com/index.php?page=coordinatesFormats&amp;lang=de"/>
        /// </summary>
        /// <param name="hemisphereAsText"></param>
        /// <param name="detailLevel"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public string ToString(bool hemisphereAsText, string detailLevel, short decimalPlaces)
        {
            string result = string.Empty;

            // Zero, including -0.0, prints as N, since only values below zero count as south.
            if (hemisphereAsText) result += lat < 0 ? "S" : "N";
            else result += (lat < 0 ? "-" : "");

            // "s" gives degrees, minutes and seconds, so 51.5 with 3 places gives N51° 30'
            // 00.000". "m" gives degrees and decimal minutes, and any other value gives decimal
            // degrees followed by *. Matching ignores case, and a null detailLevel throws.
            if (detailLevel.ToLower() == "s")
                result += $"{Math.Abs(this.Degree):00}° {Math.Abs(this.Minute):00}' {Math.Abs(this.DecimalSeconds).ToString("00" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}\"";
            else if (detailLevel.ToLower() == "m")
                result += $"{Math.Abs(this.Degree):00}° {Math.Abs(this.DecimalMinutes).ToString("00" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}'";
            else
                result += $"{Math.Abs(this.DecimalDegrees).ToString("00" + (decimalPlaces > 0 ? ("." + new string('0', decimalPlaces)) : ""))}*";

            // Degree, minutes and seconds keep the sign after truncation (-33.5 gives -33 and
            // -30.0), so each is printed through Math.Abs and the sign comes only from the prefix.
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Latitude left, Latitude right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Latitude left, Latitude right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is Latitude && Equals((Latitude)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => lat.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Latitude other) => lat == other.lat;
    }
}
