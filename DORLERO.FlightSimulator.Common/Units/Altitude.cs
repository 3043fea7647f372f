using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines an altitude, and encapsulates mathematical functions around it.
    /// </summary>
    /// <remarks>Altitude is always in feet, with helper functions to convert from/to meters.</remarks>
    public struct Altitude : IEquatable<Altitude>
    {
        #region Constants
        /// <remarks><see href="http://www.themegraphix.com/convert-metres-to-feet.htm"> Source</see></remarks>
        const double FEET_PER_METRE = 3.2808399;
        #endregion

        /// <summary>
        /// This is the only stored value, and metres are derived on every read. For example, 1000
        /// ft reads as 304.8 m.
        /// </summary>
        readonly double feet;

        /// <summary>
        /// Altitude in feet.
        /// </summary>
        public double TotalFeet => feet;

        /// <summary>
        /// Altitude in metres.
        /// </summary>
        public double TotalMetres => feet / FEET_PER_METRE;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="feet"></param>
        public Altitude(double feet) => this.feet = feet;

        /// <summary>
        /// Displayed in Feet.
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} ft", feet);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="feet"></param>
        /// <returns></returns>
        public static implicit operator Altitude(double feet) => new Altitude(feet);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="feet"></param>
        /// <returns></returns>
        public static Altitude FromFeet(double feet) => new Altitude(feet);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="metres"></param>
        /// <returns></returns>
        public static Altitude FromMetres(double metres) => new Altitude(metres * FEET_PER_METRE);

        /// <summary>
        /// Calculates the <see href="https://www.faa.gov/pilots/training/airman_certification/pressure_altitude/media/PressureAltitude.pdf">
        /// pressure altitude</see> using the standard formula:
        /// 
        /// <code>(std.atm. = 29.92" Hg = 1013.26 mb) = (29.92-atm.press) * 1000 + indicatedAlt</code>
        /// </summary>
        /// <param name="altitude">The indicated altitude.</param>
        /// <param name="pressure">The sea-level pressure.</param>
        /// <returns></returns>
        public static Altitude GetPressureAltitude(Altitude altitude, Pressure pressure) => new Altitude(((29.92 - pressure.TotalinHG) * 1000) + altitude.TotalFeet);

        /// <summary>
        /// Calculates the <see href="http://www.103.net/SportAndTravel_XC_Resources/Reference/DensityHeight.pdf">density altitude</see> using the standard formula:
        /// 
        /// <code>d = pressure + 120(Tactual - Tstandard)</code>
        /// 
        /// @see http://www.weatherquestions.com/density_altitude_formula.htm
        /// </summary>
        /// <param name="altitude">The indicated altitude.</param>
        /// <param name="pressure">The sea-level pressure.</param>
        /// <param name="temperature">The sea-level temperature.</param>
        /// <returns></returns>
        public static Altitude GetDensityAltitude(Altitude altitude, Pressure pressure, Temperature temperature)
        {
            // Pressure is read in inHg whatever unit it was built from. Each inHg below 29.92 adds
            // 1000 ft, so 30.12 inHg at 1000 ft gives 800 ft.
            var pAlt = Altitude.GetPressureAltitude(altitude, pressure);
            // Standard temperature at the pressure altitude is 15 °C less 1.98 °C per 1000 ft, so
            // at 5000 ft it is 5.1 °C.
            var factor = 15 - (0.00198 * pAlt.TotalFeet);

            // Each degree above standard adds 118.8 ft. At 25 °C and a 5000 ft pressure altitude
            // this gives 5000 + 118.8 × 19.9 ≈ 7364 ft.
            return new Altitude(pAlt.TotalFeet + (118.8 * (temperature.Centigrade - factor)));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Altitude operator -(Altitude left, Altitude right) => new Altitude(left.feet - right.feet);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Altitude operator +(Altitude left, Altitude right) => new Altitude(left.feet + right.feet);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Altitude left, Altitude right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Altitude left, Altitude right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Feet are compared exactly with no tolerance, so values reached through different
            // unit conversions can differ.
            return obj is Altitude && Equals((Altitude)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => feet.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Altitude other) => feet == other.feet;
    }
}
