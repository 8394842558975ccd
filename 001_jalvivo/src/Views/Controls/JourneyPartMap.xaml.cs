/*
 * Shows one journey part in one of three ways: as a stored snapshot image, as a polyline on a
 * native map, or through a local HTML map page in a web view whose rendered image is then
 * captured. Init picks the way from the app-wide UseNativeMap setting and from whether the
 * database already holds an image for the part's journey id and index. Init runs again each time
 * the binding context changes. On the web path, each finished page load calls LoadMaps, which
 * starts the page script and passes it the part as JSON. A later navigation whose URL contains
 * "base64" is cancelled and taken as the signal to fetch, save and show the image.
 */
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;


namespace jalvivo.Views.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JourneyPartMap : ContentView
    {
        private string filePathUrl;
        /// <summary>
        /// The part currently shown, read from BindingContext; every load path uses its JourneyId,
        /// Index and points.
        /// </summary>
        private Pt thisPart;
        bool isLoaded;
        ImageSource thisImage { get; set; }

        /// <summary>
        /// Filled either by the database lookup or by a fresh capture, then bound to PartImageView.
        /// </summary>
        public JourneyImage JourneyImage;

        /// <summary>
        /// Points of the current polyline, kept so centerMap can fit the map to them.
        /// </summary>
        List<Position> _positions = new List<Position>();

        public JourneyPartMap()
        {
            InitializeComponent();
            // Navigated starts the page script after the HTML loads; Navigating catches the page's
            // signal that an image is ready.
            WebView.Navigated += WebViewOnNavigated;
            WebView.Navigating += WebViewOnNavigating;
            try
            {
                // Init is async void, so only exceptions thrown before its first await reach this
                // catch.
                Init();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        /// <summary>
        /// A null part returns early and leaves the loading indicator visible; otherwise exactly
        /// one of the web view, image view or native map is left shown.
        /// </summary>
        public async void Init()
        {
            //loading indicator is visible
            webActivity.IsVisible = true;
            //get part being passed in
            var part = this.BindingContext as Pt;
            thisPart = part;
            if (thisPart == null) return;

            if (!App.AppViewModel.UseNativeMap)
            {

                NativeMap.IsVisible = false;
                // The stored image is looked up by journey id and part index, the same pair that
                // forms a saved image's Id.
                JourneyImage = await App.Database.GetJourneyImage(thisPart.JourneyId, thisPart.Index);

                //web view hidden by default
                if (JourneyImage == null)
                {
                    LoadWebView();
                }
                else
                {

                    WebView.IsVisible = false;

                    PartImageView.BindingContext = JourneyImage;
                    PartImageView.IsVisible = true;
                    webActivity.IsVisible = false;
                }

             }
            else
            {
                // The native map path never touches the database or the web view.
                NativeMap.IsVisible = true;
                WebView.IsVisible = false;
                PartImageView.IsVisible = false;
                LoadPolyLine();
            }
        }

        private void LoadWebView()
        {
            WebView.IsVisible = true;
            // The platform's IBaseUrl service gives the folder holding mapPage.html, so the page
            // loads as a local file.
            var baseUrl = DependencyService.Get<IBaseUrl>().Get();
            filePathUrl = Path.Combine(baseUrl, "mapPage.html");
            WebView.Source = filePathUrl;
        }

        private async void WebViewOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // The page reports a finished render by navigating to a URL containing base64; any
            // other navigation goes ahead.
            if (e.Url.Contains("base64"))
            {
                try
                {
                    // Cancelling keeps the web view on the map page, so getImage() still runs in
                    // that page.
                    e.Cancel = true;
                    // Whatever getImage() returns is stored as the image and reused on later
                    // views. A failure is reported and the loading indicator hidden, leaving the
                    // live map in view.
                    var base64Image = await WebView.EvaluateJavaScriptAsync("getImage()");
                    // A part with JourneyId "abc" and Index 2 gets the Id "abc-2".
                    JourneyImage = new JourneyImage
                    {
                        Base64Image = base64Image,
                        Id = thisPart.JourneyId + "-" + thisPart.Index,
                        JourneyId = thisPart.JourneyId,
                        Index = thisPart.Index
                    };
                    // Once saved, Init shows this image directly and skips the web map.
                    await App.Database.SaveJourneyImage(JourneyImage);
                    
                    //set image
                    PartImageView.BindingContext = JourneyImage;
                    PartImageView.IsVisible = true;
                    WebView.IsVisible = false;
                    webActivity.IsVisible = false;

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    webActivity.IsVisible = false;
                }

            }
            else
            {
                e.Cancel = false;
                return;
            }
        }

        /// <summary>
        /// Runs after a page load finishes, so the page functions exist before runMaps and
        /// addPartLines are called.
        /// </summary>
        private void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        { 
            if (thisImage == null)
                LoadMaps();
        }

        private async void LoadMaps()
        {
            try
            {
                bool isSmall = false;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Only the major version counts, so Android "7.1.2" gives 7 and turns on small
                    // mode; an unparsable version leaves it off.
                    if (int.TryParse(DeviceInfo.VersionString.Split('.')[0], out var version))
                    {
                        if (version < 8)
                            isSmall = true;
                    }

                }

                // The first argument of runMaps carries isSmall; the second is false in both
                // calls.
                if (isSmall)
                    await WebView.EvaluateJavaScriptAsync($"runMaps(true, false)");
                else
                    await WebView.EvaluateJavaScriptAsync($"runMaps(false, false)");

                if (WebView != null && thisPart != null)
                {
                    // The serialized part is spliced into the script as a JavaScript object
                    // literal.
                    var jsonPart = Newtonsoft.Json.JsonConvert.SerializeObject(thisPart);
                    await WebView.EvaluateJavaScriptAsync($"addPartLines({jsonPart})");
                    isLoaded = true;
                }
                else
                    Console.Write("not loaded");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void OnBindingContextChanged()
        {
            // Each new part reruns Init, so the control redraws for whatever part is bound.
            var leg = this.BindingContext as Pt;
            thisPart = leg;
            Init();
            

            base.OnBindingContextChanged();
        }

        private void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            // Makes this control's part the selected item of the ListView two levels up the parent
            // chain.
            var listitem = this.Parent.Parent as ListView;
            listitem.SelectedItem = this.BindingContext;
        }
        private void LoadPolyLine()
        {

            Color lineColor = Color.Gray;
            // A part with E set is drawn gray; otherwise C picks red, green or orange, and any
            // other value stays gray.
            if (thisPart.E)
                lineColor = Color.Gray;
            else
            {
                switch (thisPart.C)
                {
                    case "red":
                        lineColor = Color.Red;
                        break;
                    case "green":
                        lineColor = Color.Green;
                        break;
                    case "orange":
                        lineColor = Color.Orange;
                        break;
                }
            }

            var pLine = new Polyline { StrokeWidth = 5, StrokeColor = lineColor };
            // A new part replaces the previous one, so its points alone set the centering bounds.
            _positions.Clear();
            // Removing old elements leaves only this part's line on the map.
            NativeMap.MapElements.Clear();
            foreach (var point in thisPart.P)
            {
                var pos = new Position(point.La, point.Lo);
                _positions.Add(pos);
                pLine.Geopath.Add(pos);
            }

            NativeMap.MapElements.Add(pLine);

            //hide loading
            webActivity.IsVisible = false;
            //call to center with positions
            centerMap();

        }

        void centerMap()
        {
            // With no points there is nothing to fit, so the map stays where it was.
            if (_positions.Count == 0)
                return;

            //get minimum and maximum latitude and longitude to calculate center
            var minLatitude = _positions.Min(p => p.Latitude);
            var maxLatitude = _positions.Max(p => p.Latitude);
            var minLongitude = _positions.Min(p => p.Longitude);
            var maxLongitude = _positions.Max(p => p.Longitude);

            //Create a position for the center
            var centerLatitude = (minLatitude + maxLatitude) / 2;
            // With latitudes 10 and 12 the center is 11. The first move uses a fixed 50 km radius,
            // and the final span is 2 × 1.2 = 2.4 degrees tall, which adds a 20% margin around the
            // points.
            var centerLongitude = (minLongitude + maxLongitude) / 2;

            //Get covered radius
            var mapSpan = MapSpan.FromCenterAndRadius(new Position(centerLatitude, centerLongitude), Distance.FromKilometers(50));

            //Move to that region.
            NativeMap.MoveToRegion(mapSpan);

            //Get the center of map
            var mySpan = new MapSpan(new Position(centerLatitude, centerLongitude), Math.Abs(maxLatitude - minLatitude) * 1.2, Math.Abs(maxLongitude - minLongitude) * 1.2);

            //Move the map based on Position, LatitudeDegree and LongitudeDegree
            NativeMap.MoveToRegion(mySpan);
        }
    }
}
