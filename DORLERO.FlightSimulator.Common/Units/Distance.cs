using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a distance and encapsulates properties to convert 
    /// from various imperial and non-imperial measurements units.
    /// </summary>
    public struct Distance : IEquatable<Distance>, IComparable<Distance>
    {
        #region Constants
        // Base Unit
        private readonly double metres;
        /// <summary>
        /// Metres are the base unit. Each constant is metres per one of the named units, and reads
        /// divide by it, so 1852 m reads as 1 NM.
        /// </summary>
        private const double METRES_PER_NAUTICAL_MILE = 1852d;
        /// <summary>
        /// FromStatuteMiles(1) gives exactly 1609.34 m.
        /// </summary>
        private const double METRES_PER_STATUTE_MILE = 1609.34d;
        private const double METRES_PER_KILOMETRE = 1000.00d;
        private const double METRES_PER_YARD = 0.9144d;
        /// <summary>
        /// Feet here use 0.3048 m per foot, while Altitude uses 3.2808399 ft per metre. The two
        /// types can therefore disagree in the last digits for the same number of feet.
        /// </summary>
        private const double METRES_PER_FOOT = 0.3048d;
        private const double METRES_PER_INCH = 0.0254d;
        private const double METRES_PER_CENTIMETRE = 0.0100d;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="metres"></param>
        public Distance(double metres) => this.metres = metres;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} Metres", metres);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Distance operator -(Distance left, Distance right) => new Distance(left.metres - right.metres);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Distance operator +(Distance left, Distance right) => new Distance(left.metres + right.metres);

        /// <summary>
        /// Returns the Distance in Nautical Miles.
        /// </summary>
        public double TotalNauticalMiles => metres / METRES_PER_NAUTICAL_MILE;

        /// <summary>
        /// Returns the distance in Statute Miles.
        /// </summary>
        public double TotalStatuteMiles => metres / METRES_PER_STATUTE_MILE;

        /// <summary>
        /// Returns the distance in Kilometres.
        /// </summary>
        public double TotalKilometres => metres / METRES_PER_KILOMETRE;

        /// <summary>
        /// Returns the distance in Metres.
        /// </summary>
        public double TotalMetres => metres;

        /// <summary>
        /// Returns the distance in Yards.
        /// </summary>
        public double TotalYards => metres / METRES_PER_YARD;

        /// <summary>
        /// Returns the distance in Feet.
        /// </summary>
        public double TotalFeet => metres / METRES_PER_FOOT;

        /// <summary>
        /// Returns the distance in Inches.
        /// </summary>
        public double TotalInches => metres / METRES_PER_INCH;

        /// <summary>
        /// Returns the distance in Centimetres
        /// </summary>
        public double TotalCentimetres => metres / METRES_PER_CENTIMETRE;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="metres"></param>
        public static implicit operator Distance(double metres) => new Distance(metres);

        /// <summary>
        /// Converts from nautical miles to metres.
        /// </summary>
        /// <param name="nauticalMiles"></param>
        /// <returns></returns>
        public static Distance FromNauticalMiles(double nauticalMiles) => new Distance(nauticalMiles * METRES_PER_NAUTICAL_MILE);

        /// <summary>
        /// Converts from statute miles to metres.
        /// </summary>
        /// <param name="statuteMiles"></param>
        /// <returns></returns>
        public static Distance FromStatuteMiles(double statuteMiles) => new Distance(statuteMiles * METRES_PER_STATUTE_MILE);

        /// <summary>
        /// Converts from statute kilometres to metres.
        /// </summary>
        /// <param name="kilometres"></param>
        /// <returns></returns>
        public static Distance FromKilometres(double kilometres) => new Distance(kilometres * METRES_PER_KILOMETRE);

        /// <summary>
        /// Converts from metres to metres.
        /// </summary>
        /// <param name="metres"></param>
        /// <returns></returns>
        public static Distance FromMetres(double metres) => new Distance(metres);

        /// <summary>
        /// Converts from yards to metres.
        /// </summary>
        /// <param name="yards"></param>
        /// <returns></returns>
        public static Distance FromYards(double yards) => new Distance(yards * METRES_PER_YARD);

        /// <summary>
        /// Converts from feet to metres.
        /// </summary>
        /// <param name="feet"></param>
        /// <returns></returns>
        public static Distance FromFeet(double feet) => new Distance(feet * METRES_PER_FOOT);

        /// <summary>
        /// Converts from inches to metres.
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static Distance FromInches(double inches) => new Distance(inches * METRES_PER_INCH);

        /// <summary>
        /// Converts from the compound measurements of feet and inches to metres.
        /// </summary>
        /// <param name="feet"></param>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static Distance FromFeetAndInches(double feet, double inches)
        {
            // Both parts must be zero or more, and inches may range from 0 to 12 inclusive.
            if (feet < 0)
                throw new ArgumentOutOfRangeException("feet", "Feet cannot be below zero");

            if (inches < 0)
                throw new ArgumentOutOfRangeException("inches", "Feet cannot be below zero");

            if (inches > 12)
                throw new ArgumentOutOfRangeException("inches", "Inches cannot be greater than 12");

            // Everything is summed in inches first, so 5 ft 6 in is 66 in, or 1.6764 m.
            return new Distance(((feet * 12.0) + inches) * METRES_PER_INCH);
        }

        /// <summary>
        /// Converts from centimetres to metres.
        /// </summary>
        /// <param name="centimetres"></param>
        /// <returns></returns>
        public static Distance FromCentimetres(double centimetres) => new Distance(centimetres * METRES_PER_CENTIMETRE);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Distance left, Distance right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Distance left, Distance right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A boxed value of another type, or null, is never equal. Metres are compared exactly,
            // so NaN never equals NaN here, while CompareTo ranks two NaN values as equal.
            return obj is Distance && Equals((Distance)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => metres.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Distance other) => metres == other.metres;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Distance other) => metres.CompareTo(other.metres);
    }
}
