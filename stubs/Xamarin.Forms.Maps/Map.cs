// Stand-in for Xamarin.Forms.Maps (not served here): a map view with no renderer. It keeps its
// region and lines, the host raises MapClicked through SendMapClicked, and ToString describes
// what the map would show.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        MapType mapType;

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        public MapType MapType
        {
            get => mapType;
            set
            {
                mapType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The region last moved to; with no renderer, a move takes effect at once.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>
        /// Raises MapClicked as a tap on the map at the given position would.
        /// </summary>
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }

        /// <summary>
        /// The map type and region, then one line per polyline, e.g.
        /// "Map (Street) at 51.5074, 0.1278 spanning 5° x 1°" and
        /// "  Line #FF008000 width 5: 51.5, 0.12; 51.6, 0.13".
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder("Map (").Append(MapType).Append(')');
            if (VisibleRegion != null)
            {
                text.Append(" at ").Append(VisibleRegion.Center)
                    .Append(" spanning ").Append(Degrees(VisibleRegion.LatitudeDegrees))
                    .Append(" x ").Append(Degrees(VisibleRegion.LongitudeDegrees));
            }
            foreach (var line in MapElements.OfType<Polyline>())
            {
                text.Append("\n  ").Append(line);
            }
            return text.ToString();
        }

        static string Degrees(double degrees)
        {
            return degrees.ToString("0.#####", CultureInfo.InvariantCulture) + "°";
        }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public abstract class MapElement
    {
    }

    public class Polyline : MapElement
    {
        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public IList<Position> Geopath { get; } = new List<Position>();

        public override string ToString()
        {
            return "Line " + (StrokeColor.IsDefault ? "default" : StrokeColor.ToHex())
                + " width " + StrokeWidth.ToString("0.##", CultureInfo.InvariantCulture)
                + ": " + string.Join("; ", Geopath);
        }
    }
}
