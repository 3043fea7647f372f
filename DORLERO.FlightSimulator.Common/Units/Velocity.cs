using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a velocity in various forms, along with functions to add, subtract, and compare values.
    /// </summary>
    /// <remarks><see href="https://en.wikipedia.org/wiki/Conversion_of_units"> Conversion of Units</see></remarks>
    public struct Velocity : IEquatable<Velocity>
    {
        #region Constants
        /// <summary>
        /// Knots are the base unit. Each constant is knots per one of the named units, and reads
        /// divide by it.
        /// </summary>
        private readonly double knots;
        /// <summary>
        /// Mach is a fixed 666.739 kt, independent of altitude or temperature, so Mach 0.8 is
        /// always about 533.4 kt.
        /// </summary>
        private const double KNOTS_PER_MACH = 666.739d;
        private const double KNOTS_PER_METRESPS = 1.94384d;
        /// <summary>
        /// For example, 100 mph gives about 86.9 kt.
        /// </summary>
        private const double KNOTS_PER_MPH = 0.868976d;
        private const double KNOTS_PER_FPS = 0.592484d;
        private const double KNOTS_PER_KPH = 0.539957d;
        /// <summary>
        /// 1000 fpm is about 9.87 kt, and 100 kt reads back as about 10,127 fpm.
        /// </summary>
        private const double KNOTS_PER_FPM = 0.00987473d;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public double TotalMACH => knots / KNOTS_PER_MACH;

        /// <summary>
        /// 
        /// </summary>
        public double TotalFPM => knots / KNOTS_PER_FPM;

        /// <summary>
        /// 
        /// </summary>
        public double TotalMetresPS => knots / KNOTS_PER_METRESPS;

        /// <summary>
        /// 
        /// </summary>
        public double TotalKnots => knots;

        /// <summary>
        /// 
        /// </summary>
        public double TotalMPH => knots / KNOTS_PER_MPH;

        /// <summary>
        /// 
        /// </summary>
        public double TotalFPS => knots / KNOTS_PER_FPS;

        /// <summary>
        /// 
        /// </summary>
        public double TotalKPH => knots / KNOTS_PER_KPH;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="knots"></param>
        public Velocity(double knots) => this.knots = knots;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} kts", knots);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="knots"></param>
        /// <returns></returns>
        public static implicit operator Velocity(double knots) => new Velocity(knots);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mph"></param>
        /// <returns></returns>
        public static Velocity FromMPH(double mph) => new Velocity(mph * KNOTS_PER_MPH);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fps"></param>
        /// <returns></returns>
        public static Velocity FromFPS(double fps) => new Velocity(fps * KNOTS_PER_FPS);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fpm"></param>
        /// <returns></returns>
        public static Velocity FromFPM(double fpm) => new Velocity(fpm * KNOTS_PER_FPM);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="metresPS"></param>
        /// <returns></returns>
        public static Velocity FromMetresPS(double metresPS) => new Velocity(metresPS * KNOTS_PER_METRESPS);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="kph"></param>
        /// <returns></returns>
        public static Velocity FromKPH(double kph) => new Velocity(kph * KNOTS_PER_KPH);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="knots"></param>
        /// <returns></returns>
        public static Velocity FormKnots(double knots) => new Velocity(knots);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mach"></param>
        /// <returns></returns>
        public static Velocity FromMach(double mach) => new Velocity(mach * KNOTS_PER_MACH);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Velocity operator -(Velocity left, Velocity right) => new Velocity(left.knots - right.knots);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Velocity left, Velocity right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Velocity left, Velocity right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Knots are compared exactly with no tolerance.
            return obj is Velocity && Equals((Velocity)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => knots.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Velocity other) => knots == other.knots;
    }
}
