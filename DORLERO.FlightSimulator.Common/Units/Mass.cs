using System;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines a mass.
    /// </summary>
    public struct Mass : IEquatable<Mass>
    {
        #region Constants
        /// <summary>
        /// Kilograms are the base unit. Each constant is kilograms per one of the named units, and
        /// reads divide by it.
        /// </summary>
        private readonly double kg;
        /// <summary>
        /// The ton, stone and ounce constants are rounded independently of the pound.
        /// FromPounds(2240) gives 1016.04608 kg, while FromImpTons(1) gives 1016.05 kg.
        /// </summary>
        private const double KILOGRAMS_PER_IMP_TON = 1016.05d;
        private const double KILOGRAMS_PER_TONNE = 1000.00d;
        private const double KILOGRAMS_PER_US_TON = 907.185d;
        private const double KILOGRAMS_PER_STONE = 6.35029d;
        /// <summary>
        /// 1000 lb gives 453.592 kg, and 100 kg reads back as about 220.46 lb.
        /// </summary>
        private const double KILOGRAMS_PER_POUND = 0.453592d;
        private const double KILOGRAMS_PER_OZ = 0.0283495d;
        private const double KILOGRAMS_PER_GRAM = 0.001d;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public double TotalImpTons => kg / KILOGRAMS_PER_IMP_TON;

        /// <summary>
        /// 
        /// </summary>
        public double TotalTonnes => kg / KILOGRAMS_PER_TONNE;

        /// <summary>
        /// 
        /// </summary>
        public double TotalUSTons => kg / KILOGRAMS_PER_US_TON;

        /// <summary>
        /// 
        /// </summary>
        public double TotalStones => kg / KILOGRAMS_PER_STONE;

        /// <summary>
        /// 
        /// </summary>
        public double TotalKilograms => kg;

        /// <summary>
        /// 
        /// </summary>
        public double TotalPounds => kg / KILOGRAMS_PER_POUND;

        /// <summary>
        /// 
        /// </summary>
        public double TotalOunces => kg / KILOGRAMS_PER_OZ;

        /// <summary>
        /// 
        /// </summary>
        public double TotalGrams => kg / KILOGRAMS_PER_GRAM;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="kilograms"></param>
        public Mass(double kilograms) => kg = kilograms;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => string.Format("{0:N1} kgs", kg);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="kilograms"></param>
        /// <returns></returns>
        public static implicit operator Mass(double kilograms) => new Mass(kilograms);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="impTons"></param>
        /// <returns></returns>
        public static Mass FromImpTons(double impTons) => new Mass(impTons * KILOGRAMS_PER_IMP_TON);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tonnes"></param>
        /// <returns></returns>
        public static Mass FromTonnes(double tonnes) => new Mass(tonnes * KILOGRAMS_PER_TONNE);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="usTons"></param>
        /// <returns></returns>
        public static Mass FromUSTons(double usTons) => new Mass(usTons * KILOGRAMS_PER_US_TON);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stones"></param>
        /// <returns></returns>
        public static Mass FromStones(double stones) => new Mass(stones * KILOGRAMS_PER_STONE);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="kilograms"></param>
        /// <returns></returns>
        public static Mass FromKilograms(double kilograms) => new Mass(kilograms);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pounds"></param>
        /// <returns></returns>
        public static Mass FromPounds(double pounds) => new Mass(pounds * KILOGRAMS_PER_POUND);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ounces"></param>
        /// <returns></returns>
        public static Mass FromOunces(double ounces) => new Mass(ounces * KILOGRAMS_PER_OZ);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="grams"></param>
        /// <returns></returns>
        public static Mass FromGrams(double grams) => new Mass(grams * KILOGRAMS_PER_GRAM);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Mass left, Mass right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Mass left, Mass right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Kilograms are compared exactly with no tolerance.
            return obj is Mass && Equals((Mass)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => kg.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Mass other) => kg == other.kg;
    }
}
