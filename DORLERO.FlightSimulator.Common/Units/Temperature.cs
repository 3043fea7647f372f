using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a temperature.
    /// </summary>
    public struct Temperature : IEquatable<Temperature>
    {
        #region Constants
        /// <summary>
        /// Stored in degrees Celsius. Fahrenheit and Kelvin are derived on each read.
        /// </summary>
        private readonly double centigrade;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public double Centigrade => centigrade;

        /// <summary>
        /// 
        /// </summary>
        public double Fahrenheit => (centigrade * 9.0 / 5.0) + 32;

        /// <summary>
        /// 
        /// </summary>
        public double Kelvin => centigrade + 273.15;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="temp"></param>
        public Temperature(double temp)
        {
            // Every construction path passes this check, including the implicit conversion and all
            // From methods. FromKelvin(-1) and FromFahrenheit(-460), which is about -273.33 °C,
            // both throw. NaN passes because the comparison is false, and default(Temperature)
            // skips the check and holds 0 °C.
            if (temp < -273.15)
                throw new ArgumentOutOfRangeException($"{temp} is less than absolute zero.");

            centigrade = temp;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} Centigrade", centigrade);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="centigrade"></param>
        /// <returns></returns>
        public static implicit operator Temperature(double centigrade) => new Temperature(centigrade);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="centigrade"></param>
        /// <returns></returns>
        public static Temperature FromCentigrade(double centigrade) => new Temperature(centigrade);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fahrenheit"></param>
        /// <returns></returns>
        public static Temperature FromFahrenheit(double fahrenheit) => new Temperature((fahrenheit - 32.0) * 5.0 / 9.0);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="kelvin"></param>
        /// <returns></returns>
        public static Temperature FromKelvin(double kelvin) => new Temperature(kelvin - 273.15);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Temperature left, Temperature right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Temperature left, Temperature right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is Temperature && Equals((Temperature)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => centigrade.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Temperature other) => centigrade == other.centigrade;
    }
}
