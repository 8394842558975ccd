/*
 * Menu entry with title, route, template, icon and visibility flags. FontType defaults to
 * "ionicon" unless the entry sets another.
 */
using Xamarin.Forms;

namespace jalvivo.Models
{
    public class MenuItem
    {
        public MenuItem()
        {
        }

        public string Title { get; set; }

        public string Route { get; set; }

        public DataTemplate DataTemplate { get; set; }
        public string FontIcon { get; set; }
        public string FontType { get; set; } = "ionicon";
        public bool LoggedInOnly { get; set; }
        public bool PolicyHolderOnly { get; set; }
    }
}
