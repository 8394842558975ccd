/*
 * A reusable tile view exposes three bindable string properties, and any change to one of them
 * copies all three current values into the tile's text elements through one shared callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsTile : ContentView
    {
        
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            // Setting an equal value is skipped, so no change notification or callback fires for
            // it.
            set { if (Text != value) SetValue(TextProperty, value); }
        }
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { if (Value != value) SetValue(ValueProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { if (Title != value) SetValue(TitleProperty, value); }
        }

        
        /// <summary>
        /// Each property defaults to an empty string, binds two-way by default and uses the same
        /// change callback.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string),
                typeof(ContentView), string.Empty, BindingMode.TwoWay, propertyChanged: HandleTextPropertyChanged);

        public static BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(string),
                typeof(ContentView), string.Empty, BindingMode.TwoWay, propertyChanged: HandleTextPropertyChanged);

        public static BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string),
                typeof(ContentView), string.Empty, BindingMode.TwoWay, propertyChanged: HandleTextPropertyChanged);

        public StatsTile()
        {
            // Creates the named child elements that the change callback writes to.
            InitializeComponent();            
        }

        /// <summary>
        /// Ignores oldValue and newValue and refreshes all three elements from the current
        /// properties, so changing Value also rewrites Text and Title.
        /// </summary>
        static void HandleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (StatsTile)bindable;
            instance.txtText.Text = instance.Text;
            instance.txtValue.Text = instance.Value;
            instance.txtTitle.Text = instance.Title;
        }
    }
}
