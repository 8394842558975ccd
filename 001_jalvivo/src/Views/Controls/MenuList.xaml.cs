/*
 * Reusable Xamarin.Forms view whose layout comes from XAML compiled into the assembly.
 */
using jalvivo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuList : ContentView
    {
        /// <summary>
        /// Read once at construction, so a later reassignment of App.User does not update it.
        /// </summary>
        readonly User user = App.User;
        public MenuList()
        {
            InitializeComponent();
        }
    }
}
