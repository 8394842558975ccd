using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    /// <summary>
    /// The shell's title bar: the logo, with the page's title beside it when one is given.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBar : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TitleBar));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public TitleBar()
        {
            InitializeComponent();
        }
    }
}
