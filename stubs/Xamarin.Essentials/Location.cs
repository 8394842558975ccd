// Stand-in for Xamarin.Essentials (not served here): a map point and the great-circle distance
// between two points, by the haversine formula on a sphere of radius 6371 km.
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        const double EarthRadiusKilometers = 6371;
        const double KilometersPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// E.g. London (51.5074, -0.1278) to Paris (48.8566, 2.3522) is about 344 km or 214 miles.
        /// </summary>
        public static double CalculateDistance(Location from, Location to, DistanceUnits units)
        {
            var lat1 = Radians(from.Latitude);
            var lat2 = Radians(to.Latitude);
            var dLat = lat2 - lat1;
            var dLon = Radians(to.Longitude - from.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers / KilometersPerMile : kilometers;
        }

        static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
