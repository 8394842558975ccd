/*
 * Shows the app's version and build number in the menu header's label when the control is created.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuHeader : ContentView
    {
        public string VersionLabel { get; set; }
        public MenuHeader()
        {
            InitializeComponent();

            // With version 1.2 and build 34 this gives "Version 1.2:34".
            VersionLabel = string.Format("Version {0}:{1}", AppInfo.VersionString, AppInfo.BuildString);
            // The label is set only once, so later changes to VersionLabel don't update it.
            lblVersion.Text = VersionLabel;
        }
    }
}
