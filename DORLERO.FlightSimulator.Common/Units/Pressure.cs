using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a pressure.
    /// </summary>
    public struct Pressure : IEquatable<Pressure>
    {
        #region Constants
        /// <summary>
        /// Pascals are the base unit, and reads divide by the constant for the requested unit.
        /// </summary>
        private readonly double pascals;
        /// <summary>
        /// 1013.25 hPa is 101,325 Pa, which is one atmosphere.
        /// </summary>
        private const double PASCALS_PER_HECTOPASCAL = 100d;
        private const double PASCALS_PER_PSI = 6894.76;
        /// <summary>
        /// The pressure-altitude formula in Altitude reads this value. 29.92 inHg is 101,320.8 Pa,
        /// while one atmosphere of 101,325 Pa reads as about 29.921 inHg.
        /// </summary>
        private const double PASCALS_PER_INHG = 3386.39;
        private const double PASCALS_PER_BAR = 100000d;
        private const double PASCALS_PER_ATMOSPHERE = 101325d;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public double TotalHectopascals => pascals / PASCALS_PER_HECTOPASCAL;

        /// <summary>
        /// 
        /// </summary>
        public double TotalPascals => pascals;

        /// <summary>
        /// 
        /// </summary>
        public double TotalPSI => pascals / PASCALS_PER_PSI;

        /// <summary>
        /// 
        /// </summary>
        public double TotalinHG => pascals / PASCALS_PER_INHG;

        /// <summary>
        /// 
        /// </summary>
        public double TotalBar => pascals / PASCALS_PER_BAR;

        /// <summary>
        /// 
        /// </summary>
        public double TotalAtmosphere => pascals / PASCALS_PER_ATMOSPHERE;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pa"></param>
        public Pressure(double pa) => pascals = pa;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} Pascals", pascals);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pascals"></param>
        /// <returns></returns>
        public static implicit operator Pressure(double pascals) => new Pressure(pascals);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hPA"></param>
        /// <returns></returns>
        public static Pressure FromHectopascals(double hPA) => new Pressure(hPA * PASCALS_PER_HECTOPASCAL);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pascal"></param>
        /// <returns></returns>
        public static Pressure FromPascals(double pascal) => new Pressure(pascal);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="psi"></param>
        /// <returns></returns>
        public static Pressure FromPSI(double psi) => new Pressure(psi * PASCALS_PER_PSI);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inHG"></param>
        /// <returns></returns>
        public static Pressure FrominHG(double inHG) => new Pressure(inHG * PASCALS_PER_INHG);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bar"></param>
        /// <returns></returns>
        public static Pressure FromBar(double bar) => new Pressure(bar * PASCALS_PER_BAR);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="atmosphere"></param>
        /// <returns></returns>
        public static Pressure FromAtmosphere(double atmosphere) => new Pressure(atmosphere * PASCALS_PER_ATMOSPHERE);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Pressure left, Pressure right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Pressure left, Pressure right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Pascals are compared exactly with no tolerance.
            return obj is Pressure && Equals((Pressure)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => pascals.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Pressure other) => pascals == other.pascals;
    }
}
