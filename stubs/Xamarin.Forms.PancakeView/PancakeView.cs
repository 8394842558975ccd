// Stand-in for Xamarin.Forms.PancakeView (not served here): a ContentView that keeps its corner
// radius and shadow; nothing is drawn.
namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get; set; }

        public DropShadow Shadow { get; set; }
    }

    public class DropShadow
    {
        public Color Color { get; set; }

        public Point Offset { get; set; }
    }
}
