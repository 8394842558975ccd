// Stand-in for Xamarin.Forms.Maps (not served here): positions, distances and map regions, using
// a spherical Earth of radius 6371 km.
using System;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + ", "
                + Longitude.ToString("0.#####", CultureInfo.InvariantCulture);
        }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        readonly double meters;

        Distance(double meters)
        {
            this.meters = meters;
        }

        public double Kilometers => meters / 1000;

        public double Miles => meters / MetersPerMile;

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }
    }

    public class MapSpan
    {
        // One degree of latitude on a sphere of radius 6371 km.
        const double KilometersPerDegree = 2 * Math.PI * 6371 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// Half the smaller side of the span, e.g. 0.2 by 0.5 degrees at the equator gives about
        /// 11.1 km.
        /// </summary>
        public Distance Radius
        {
            get
            {
                var height = LatitudeDegrees * KilometersPerDegree;
                var width = LongitudeDegrees * KilometersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromKilometers(Math.Min(height, width) / 2);
            }
        }

        /// <summary>
        /// The span whose Radius is the given distance, e.g. 50 km around a point.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / KilometersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
