using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionButton : ContentView
    {
        public ActionButton()
        {
            InitializeComponent();
        }

        // This method is called as many times as the amount of buttons that 
        // the user wants to have. It adds those buttons to the panel. Since it is 
        // optional to take command and argument from user, those parameters should have 
        // default values, so that they can be omitted when passed in this method.
        public void AddButton(string label, EventHandler handler = null, System.Windows.Input.ICommand cmd = null, object param = null)
        {
            Button btn = new Button
            {
                Text = label, 
                FontSize = 10,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                Margin = 0,
                Padding = 0
            };
            btn.Clicked += (sender, args) =>
            {
                // Every click collapses the panel first, whatever handler or command was given.
                ThisExpander.IsExpanded = false;
                handler?.Invoke(sender, args);
            };
            // Command has been passed
            if (cmd != null)
            {
                // The command runs on click alongside the handler, so passing both runs both.
                btn.Command = cmd;
                btn.CommandParameter = param;
            }

            // The expander is rotated 180 degrees so the list opens upward, and turning each
            // button back by 180 keeps its label upright.
            btn.Rotation = 180;
            buttonList.Children.Add(btn);
        }

        private void BtnShare_OnClicked(object sender, EventArgs e)
        {
            // Hide Parent then Share
            actionButtonParent.IsVisible = false;
            // The panel is hidden before the capture and shown again as soon as CaptureAndSend
            // returns.
            var shareScreenshot = new Helpers.ShareScreenshot();
            shareScreenshot.CaptureAndSend("Use FluxLearner");
            actionButtonParent.IsVisible = true;
            ThisExpander.IsExpanded = false;


        }
    }
}
