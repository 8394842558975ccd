using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPage : ContentPage
    {
        /// <summary>
        /// Code-behind for markup compiled at build time via XamlCompilation.
        /// </summary>
        public ProgressPage()
        {
            // Builds the markup tree; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
