/*
 * Pairs a Latitude and a Longitude into an immutable position and computes great-circle relations
 * on a sphere whose radius is given in nautical miles. DistanceTo applies the haversine formula
 * and returns a Distance. BearingTo gives the initial true bearing in degrees, which DirectionFrom
 * sorts into one of sixteen 22.5-degree sectors. GetCentralGeoPosition averages positions as 3D
 * unit vectors and turns the mean back into latitude and longitude.
 */
using System;

using DORLERO.FlightSimulator.Common.Enums;
using System.Collections.Generic;
using System.Linq;

namespace DORLERO.FlightSimulator.Common.Units
{
    /// <summary>
    /// Defines an instance of latitude and longitude
    /// </summary>
    public struct GeoPosition : IEquatable<GeoPosition>
    {
        #region Constants
        /// <remarks><see href="https://en.wikipedia.org/wiki/International_Civil_Aviation_Organization">Source</see></remarks>
        private const double EARTH_RADIUS_NM = 3440.06479482d;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Latitude Lat { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public Longitude Long { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public GeoPosition(Latitude latitude, Longitude longitude)
        {
            // Latitude and Longitude normalise out-of-range degrees in their own constructors, so
            // values passed here, including implicit doubles, are already folded into range.
            Lat = latitude;
            Long = longitude;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() => Lat.ToString() + ", " + Long.ToString();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hemisphereAsText"></param>
        /// <param name="detailLevel"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public string ToString(bool hemisphereAsText, string detailLevel, short decimalPlaces = 3) =>
            Lat.ToString(hemisphereAsText, detailLevel, decimalPlaces) + ", " + Long.ToString(hemisphereAsText, detailLevel, decimalPlaces);

        /// <summary>
        /// Calculates the <see href="www.movable-type.co.uk/scripts/latlong.html">haversine formula</see> distance between two coordinates
        /// </summary>
        /// <param name="target">The destination coordinates.</param>
        /// <returns></returns>
        public Distance DistanceTo(GeoPosition target)
        {
            // Differences are taken in degrees and then converted. From 170 to -170 gives -340,
            // whose half-angle sine squared equals that of +20, so crossing 180 still yields the
            // short distance.
            var radLat = (target.Lat.DecimalDegrees - Lat.DecimalDegrees).ToRadians();
            var radLong = (target.Long.DecimalDegrees - Long.DecimalDegrees).ToRadians();

            // haversine is the square of half the chord between the points on a unit sphere: 0 for
            // identical points and 1 for antipodes.
            var haversine = Math.Pow(Math.Sin(radLat / 2), 2) + Math.Cos(Lat.DecimalDegrees.ToRadians()) * Math.Cos(target.Lat.DecimalDegrees.ToRadians()) * Math.Pow(Math.Sin(radLong / 2), 2);
            // Atan2 of sqrt(a) and sqrt(1 - a) gives the central angle in radians, from 0 to pi.
            var angularDistance = 2 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1 - haversine));

            // Arc length is radius times angle. One degree (0.017453 rad) gives about 60.04 NM,
            // which FromNauticalMiles stores in metres.
            return Distance.FromNauticalMiles(EARTH_RADIUS_NM * angularDistance);
        }

        /// <summary>
        /// Calculates the <see href="http://www.igismap.com/formula-to-find-bearing-or-heading-angle-between-two-points-latitude-longitude/">true bearing</see>.
        /// </summary>
        /// <param name="target">The destination coordinates.</param>
        /// <returns></returns>
        public double BearingTo(GeoPosition target)
        {
            var radLat = Lat.RadiansDegrees;
            var radLong = Long.RadiansDegrees;
            var radLatTarget = target.Lat.RadiansDegrees;
            var radLongTarget = target.Long.RadiansDegrees;

            // x is the longitude difference. y is the northward component of the initial direction
            // and Sin(x)*Cos(latTarget) the eastward one, so Atan2(east, north) measures clockwise
            // from north.
            var x = radLongTarget - radLong;
            var y = Math.Cos(radLat) * Math.Sin(radLatTarget) - Math.Sin(radLat) * Math.Cos(radLatTarget) * Math.Cos(x);

            var brng = Math.Atan2(Math.Sin(x) * Math.Cos(radLatTarget), y).ToDegrees();
            // Atan2 yields -180 to 180 degrees; adding 360 to negatives maps, for example, -90
            // (due west) to 270, giving a 0 to 360 range.
            return brng < 0 ? brng + 360.0 : brng;
        }

        /// <summary>
        /// Calculates the direction as a <see cref="Cardinal"/> from the source to the current coordinates
        /// using a simple 16-point compass.
        /// </summary>
        /// <param name="target">The destination coordinates.</param>
        /// <returns></returns>
        public Cardinal DirectionFrom(GeoPosition target)
        {
            // The bearing runs from this position to target, and each sector returns the opposite
            // compass point. The result therefore names where this position lies as seen from
            // target. The inline comments name the bearing's sector, not the returned value.
            var bearingDegree = BearingTo(target);

            // Each sector spans 22.5 degrees around a compass point, and the first and last
            // branches together cover 348.75 to 11.25. For example, a bearing of 100 falls below
            // 101.25 and returns W.
            if (bearingDegree < 11.25)
            {
                // North
                return Cardinal.S;
            }
            else if (bearingDegree < 33.75)
            {
                // NorthNorthEast
                return Cardinal.SSW;
            }
            else if (bearingDegree < 56.25)
            {
                // NorthEast
                return Cardinal.SW;
            }
            else if (bearingDegree < 78.75)
            {
                // EastNorthEast
                return Cardinal.WSW;
            }
            else if (bearingDegree < 101.25)
            {
                // East
                return Cardinal.W;
            }
            else if (bearingDegree < 123.75)
            {
                // EastSouthEast
                return Cardinal.WNW;
            }
            else if (bearingDegree < 146.25)
            {
                // SouthEast
                return Cardinal.NW;
            }
            else if (bearingDegree < 168.75)
            {
                // SouthSouthEast
                return Cardinal.NNW;
            }
            else if (bearingDegree < 191.25)
            {
                // South
                return Cardinal.N;
            }
            else if (bearingDegree < 213.75)
            {
                // SouthSouthWest
                return Cardinal.NNE;
            }
            else if (bearingDegree < 236.25)
            {
                // SouthWest
                return Cardinal.NE;
            }
            else if (bearingDegree < 258.75)
            {
                // WestSouthWest
                return Cardinal.ENE;
            }
            else if (bearingDegree < 281.25)
            {
                // West
                return Cardinal.E;
            }
            else if (bearingDegree < 303.75)
            {
                // WestNorthWest
                return Cardinal.ESE;
            }
            else if (bearingDegree < 326.25)
            {
                // NorthWest
                return Cardinal.SE;
            }
            else if (bearingDegree < 348.75)
            {
                // NorthNorthWest
                return Cardinal.SSE;
            }
            else
            {
                // North
                return Cardinal.S;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(GeoPosition left, GeoPosition right) => (left == null && right == null) || (left != null && left.Equals(right));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(GeoPosition left, GeoPosition right) => !(left == right);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a boxed GeoPosition, including null, gives false.
            return obj is GeoPosition && Equals((GeoPosition)obj);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => Lat.GetHashCode() ^ Long.GetHashCode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(GeoPosition other) => Lat.Equals(other.Lat) && Long.Equals(other.Long);

        /// <summary>
        /// Get central position from a list of GeoPositions.
        /// </summary>
        /// <param name="geoCoordinates">A list of the GeoPositions.</param>
        /// <returns>GeoCoordinate - Central position of the list of provided coordinates</returns>
        public static GeoPosition GetCentralGeoPosition(IList<GeoPosition> geoCoordinates)
        {
            // A single entry is returned as is, without the trigonometric round trip. A null list
            // throws on Count. An empty list falls through, divides 0 by 0, and yields NaN in both
            // components.
            if (geoCoordinates.Count == 1)
            {
                return geoCoordinates.Single();
            }

            double x = 0;
            double y = 0;
            double z = 0;
            // Each position becomes a point on the unit sphere, with x toward longitude 0 on the
            // equator, y toward 90 E and z toward the north pole; the points are then summed.
            foreach (var geoCoordinate in geoCoordinates)
            {
                var latitude = geoCoordinate.Lat.DecimalDegrees * Math.PI / 180;
                var longitude = geoCoordinate.Long.DecimalDegrees * Math.PI / 180;

                x += Math.Cos(latitude) * Math.Cos(longitude);
                y += Math.Cos(latitude) * Math.Sin(longitude);
                z += Math.Sin(latitude);
            }

            var total = geoCoordinates.Count;

            // Dividing by the count gives the mean vector, which lies inside the sphere. Only its
            // direction is used for the centre.
            x = x / total;
            y = y / total;
            z = z / total;

            // Longitude is the mean's angle in the equatorial plane and latitude its angle above
            // that plane. For example, (0,0) and (0,90) average to (0.5,0.5,0), giving longitude
            // 45 and latitude 0.
            var centralLongitude = Math.Atan2(y, x);
            var centralSquareRoot = Math.Sqrt(x * x + y * y);
            var centralLatitude = Math.Atan2(z, centralSquareRoot);

            return new GeoPosition(centralLatitude * 180 / Math.PI, centralLongitude * 180 / Math.PI);
        }
    }
}
