using System;
using DORLERO.FlightSimulator.Common.Enums;
using DORLERO.FlightSimulator.Common.Units;

namespace DORLERO.FlightSimulator.Common
{
    /// <summary>
    /// Defines simulator specific calculations related to navigation, positioning, altitudes, etc
    /// </summary>
    public static class FSMath
    {
        /// <summary>
        /// Returns the largest of two Altitudes.
        /// </summary>
        /// <param name="a1">The first Altitude.</param>
        /// <param name="a2">The second Altitude.</param>
        /// <returns></returns>
        public static Altitude Max(Altitude a1, Altitude a2) => a1.TotalMetres > a2.TotalMetres ? a1 : a2;

        /// <summary>
        /// Returns the largest of two Velocitystructures.
        /// </summary>
        /// <param name="v1">The first Velocity.</param>
        /// <param name="v2">The second Velocity.</param>
        /// <returns></returns>
        public static Velocity Max(Velocity v1, Velocity v2) => v1.TotalKnots > v2.TotalKnots ? v1 : v2;

        /// <summary>
        /// Calculates the compass heading (TRUE) between two headings taking
        /// the <see href="https://en.wikipedia.org/wiki/Bearing_(navigation)#Turns_and_beyond_180.C2.B0">rule of 180</see> into
        /// consideration.
        /// </summary>
        /// <param name="headingOne">The start heading.</param>
        /// <param name="headingTwo">The end heading.</param>
        /// <returns></returns>
        public static double CalculateHeading(double headingOne, double headingTwo)
        {
            // The result is a signed turn in degrees, positive to the right: 350 to 10 gives +20,
            // and 10 to 350 gives -20.
            double difference = headingTwo - headingOne;
            var absoluteBearing = Math.Abs(difference);

            // An exact 180° difference always comes back as +180, whichever heading is given
            // first.
            if (absoluteBearing <= 180)
                return absoluteBearing == 180 ? absoluteBearing : difference;
            else if (headingTwo > headingOne)
                return absoluteBearing - 360;
            else
                return 360 - absoluteBearing;
        }
    }
}
