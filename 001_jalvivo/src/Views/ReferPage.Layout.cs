/*
 * Builds the referral page's whole view tree in code and binds it to the page's binding context.
 * Two panels share the main grid's middle row. The "State" value, passed through the state
 * converter with "hasfriends" or "nofriends", decides which panel shows. The friends panel holds
 * three friend buttons bound to Friends[0] to Friends[2] and three summary tiles built by one
 * helper. Styles and colors come from application resources, and font sizes bind to shared App
 * sources.
 */
using System;
using jalvivo.Converters;
using jalvivo.Resources;
using jalvivo.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferPage : ContentPage
    {
        public struct Refer
        {
            public Int32 FriendBarCount { get; set; }
            public String FriendDesc { get; set; }
            public String FriendText { get; set; }
            public String FriendImage { get; set; }
            public String FriendImageURL { get; set; }
            public String FriendRewardImageURL { get; set; }
            public String FriendReferID { get; set; }
            public Boolean FriendPointsReceived { get; set; }
            public Boolean FriendRewardReceived { get; set; }
        }

        struct Reward
        {
            public String Image { get; set; }
            public String Text { get; set; }
            public Boolean Received { get; set; }
        }

        private ReferFriendButton frmOne;
        private ReferFriendButton frmTwo;
        private ReferFriendButton frmThree;
        private Grid grdSummary;
        private Frame frmPending;
        private Frame frmAccepted;
        private Frame frmComplete;
        private Button btnGo;

        /// <summary>
        /// Both converters are added to the page resources before any control is built. The same
        /// state converter instance serves both panels and every summary tile.
        /// </summary>
        private void InitializeComponent()
        {
            var stateConverter = new StateVisibilityConverter();
            var friendColorConverter = new ReferFriendColorConverter();

            Shell.SetTitleView(this, new TitleBar());
            Resources.Add("Converter1", stateConverter);
            Resources.Add("Converter2", friendColorConverter);
            Resources.Add("FriendButton", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightGray },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10) }
                }
            });

            // Title
            var spanRefer = new Span { Text = "Refer a ", Style = FindAppResource<Style>("TitleText") };
            spanRefer.SetBinding(Span.FontSizeProperty, new Binding(".", source: App.fontSizes30));
            var spanFriend = new Span { Text = "Friend", FontAttributes = FontAttributes.Bold, Style = FindAppResource<Style>("TitleText") };
            spanFriend.SetBinding(Span.FontSizeProperty, new Binding(".", source: App.fontSizes30));

            var lblTitle = new Label
            {
                Style = FindAppResource<Style>("TitleText"),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 30, 0, 0),
                FormattedText = new FormattedString { Spans = { spanRefer, spanFriend } }
            };
            lblTitle.SetBinding(Label.FontSizeProperty, new Binding(".", source: App.fontSizes30));

            // Friends already referred
            frmOne = new ReferFriendButton();
            frmOne.SetBinding(BindableObject.BindingContextProperty, "Friends[0]");
            frmTwo = new ReferFriendButton();
            frmTwo.SetBinding(BindableObject.BindingContextProperty, "Friends[1]");
            frmThree = new ReferFriendButton();
            frmThree.SetBinding(BindableObject.BindingContextProperty, "Friends[2]");

            grdSummary = new Grid
            {
                Margin = new Thickness(20, 0),
                IsVisible = true,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            frmPending = CreateSummaryTile(stateConverter, "FriendsPending", AppResources.ReferTileReferred);
            grdSummary.Children.Add(frmPending, 0, 1);

            frmAccepted = CreateSummaryTile(stateConverter, "FriendsAccepted", "Friends that have accepted");
            grdSummary.Children.Add(frmAccepted, 1, 1);

            frmComplete = CreateSummaryTile(stateConverter, "FriendsCompleted", AppResources.ReferTileJoined);
            frmComplete.HasShadow = true;
            grdSummary.Children.Add(frmComplete, 2, 1);

            var lblSummaryDesc = new Label
            {
                Style = FindAppResource<Style>("ParagraphText"),
                Text = AppResources.ReferDesc6
            };
            lblSummaryDesc.SetBinding(Label.FontSizeProperty, new Binding(".", source: App.fontSizes20));

            var scrFriends = new ScrollView
            {
                Content = new StackLayout
                {
                    Margin = new Thickness(30, 0),
                    Children = { frmOne, frmTwo, frmThree, grdSummary, lblSummaryDesc }
                }
            };
            scrFriends.SetBinding(VisualElement.IsVisibleProperty, new Binding("State", converter: stateConverter, converterParameter: "hasfriends"));

            // No friends referred yet
            btnGo = new Button
            {
                Style = FindAppResource<Style>("RegisterButton"),
                Text = AppResources.ReferGoBtn
            };
            btnGo.Clicked += BtnGo_OnClicked;

            var stkNoFriends = new StackLayout
            {
                Children =
                {
                    CreateParagraph(AppResources.ReferDesc1),
                    CreateParagraph(AppResources.ReferDesc2),
                    CreateParagraph(AppResources.ReferDesc3),
                    CreateParagraph(AppResources.ReferDesc4),
                    CreateParagraph(AppResources.ReferDesc5),
                    btnGo
                }
            };
            stkNoFriends.SetBinding(VisualElement.IsVisibleProperty, new Binding("State", converter: stateConverter, converterParameter: "nofriends"));

            var footer = new LastUpdateFooter();
            footer.SetBinding(LastUpdateFooter.DataTimeProperty, "DataTime");
            footer.SetBinding(LastUpdateFooter.DataTimeTicksProperty, "DataTimeTicks");

            var grdMain = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grdMain.Children.Add(lblTitle, 0, 0);
            grdMain.Children.Add(scrFriends, 0, 1);
            grdMain.Children.Add(stkNoFriends, 0, 1);
            grdMain.Children.Add(footer, 0, 2);

            var refreshView = new RefreshView
            {
                Content = new ScrollView { Content = grdMain }
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            Content = refreshView;
        }

        static Frame CreateSummaryTile(IValueConverter converter, string path, string caption)
        {
            var indicator = new ActivityIndicator
            {
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            // All three bindings pass "NULL", so the spinner's enabled, running and visible states
            // always come from one converter result on the same value.
            indicator.SetBinding(VisualElement.IsEnabledProperty, new Binding(path, converter: converter, converterParameter: "NULL"));
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(path, converter: converter, converterParameter: "NULL"));
            indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: converter, converterParameter: "NULL"));

            var lblCount = new Label
            {
                TextColor = FindAppResource<Color>("PrimaryColor"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblCount.SetBinding(Label.FontSizeProperty, new Binding(".", source: App.fontSizes30));
            // Uses "NOTNULL" where the spinner uses "NULL", so the converter decides the count's
            // visibility and the spinner's visibility from the same bound value.
            lblCount.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: converter, converterParameter: "NOTNULL"));
            lblCount.SetBinding(Label.TextProperty, path);

            var lblCaption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = caption
            };
            lblCaption.SetBinding(Label.FontSizeProperty, new Binding(".", source: App.fontSizes10));

            return new Frame
            {
                Padding = new Thickness(8),
                BorderColor = FindAppResource<Color>("PrimaryColor"),
                CornerRadius = 20,
                Content = new StackLayout
                {
                    Children =
                    {
                        indicator,
                        lblCount,
                        new BoxView { Color = Color.Gray, HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill },
                        lblCaption
                    }
                }
            };
        }

        static Label CreateParagraph(string text)
        {
            return new Label
            {
                Style = FindAppResource<Style>("ParagraphText"),
                Margin = new Thickness(10),
                Text = text
            };
        }

        /// <summary>
        /// Casts the application-level resource straight to T, so a stored value of another type
        /// makes the cast throw. Application.Current must already be set when this is called.
        /// </summary>
        static T FindAppResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
