/*
 * Shows when data was last refreshed and marks it as stale. Two one-way bindable properties, a
 * DateTime and a string, each feed a named label. OnPropertyChanged formats the time through a
 * localized resource string. It turns that time red and shows a warning label when the time is
 * more than 12 hours old, and otherwise uses the app's PrimaryColor resource.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LastUpdateFooter : ContentView
    {
        public static readonly BindableProperty DataTimeProperty =
            BindableProperty.Create(nameof(DataTime), typeof(DateTime), typeof(LastUpdateFooter), null, BindingMode.OneWay);

        public DateTime DataTime {
            get { return (DateTime)GetValue(DataTimeProperty); }
            set { SetValue(DataTimeProperty, value); }
        }

        public static readonly BindableProperty DataTimeTicksProperty =
            BindableProperty.Create(nameof(DataTimeTicks), typeof(string), typeof(LastUpdateFooter), null, BindingMode.OneWay);

        public string DataTimeTicks {
            get { return (string)GetValue(DataTimeTicksProperty); }
            set { SetValue(DataTimeTicksProperty, value); }
        }

        public LastUpdateFooter()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == DataTimeProperty.PropertyName)
            {
                DataTimeLabel.Text = string.Format(jalvivo.Resources.AppResources.APIRefresh, DataTime.ToString());
                // The cutoff is now minus 12 hours. For example, at 20:00 a DataTime of 07:00 the
                // same day is before 08:00, so it is stale.
                if (DataTime < DateTime.Now.AddHours(-12))
                {
                    DataTimeLabel.TextColor = Color.Red;
                    OutOfDateWarningLabel.IsVisible = true;
                }
                else
                {
                    DataTimeLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                    OutOfDateWarningLabel.IsVisible = false;
                }
            }
            if (propertyName == DataTimeTicksProperty.PropertyName)
            {
                // The string is shown exactly as bound, with no parsing or formatting.
                DataTimeTicksLabel.Text = DataTimeTicks;
            }
        }
    }
}
