using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;
using jalvivo.Annotations;
using System.IO;
using System.Windows.Input;

namespace jalvivo.Views
{
    public partial class JourneyPage : ContentPage
    {
        JourneysViewModel vm;
        private string filePathUrl;

        private List<Position> _positions; //stores all the points that are used on the map so we know where to zoom to
        private List<Polyline> _polylines; //used to store the lines displayed on the map - so we can highlight them if touched and turn off and on
        private List<Pt> _parts; //used to track the details of the route - if the user touches a part of the route we use this to find out why it's highlighted
        [CanBeNull]
        private Polyline _selectedPolyline;
        private double InitialZoomLevel;
        public ICommand InfringmentClick { get; set; }

        public JourneyPage(JourneysViewModel vm)
        {
            try
            {
                InitializeComponent();
                this.vm = vm;
                BindingContext = vm;
                InfringmentClick = new Command(ExecuteInfringementClick);
                // The page always opens on the map rather than the infringement list.
                vm.State = "MAP";

                //we need to defer generating our maps to prevent the mapkit crash when using xamarin maps which uses mapkit and HWV.  see https://github.com/Microsoft/appcenter-sdk-xamarin/issues/596
                LoadNativeMaps();
            }
            catch (Exception ex)
            {
                // Any failure while building the page is told to the user.
                Application.Current.MainPage.DisplayAlert("Error", "There was a problem opening this page, please try again", "OK");
            }
        }

        private void NativeMapOnMapClicked(object sender, MapClickedEventArgs e)
        {
            try
            {
                //we're using the native map here as the route on the map viewer is not suitable for touching or looking at the lap infringment details
                var closestRoute = GetClosestPolyLineAndDistance(e.Position.Latitude, e.Position.Longitude);

                Console.WriteLine($"Nearest Distance is {closestRoute.Item2}");

                foreach (var polyline in _polylines)
                {
                    polyline.StrokeWidth = 5; //reset all the routes back to 'normal' width
                }
                showPopup("");

                Console.WriteLine(closestRoute.Item2);

                //  1 mile = 1.6 kilometers

                var distDeg = nativeMap.VisibleRegion.Radius
                    .Miles; //we need to calc allowable distance based on zoom level.  this is a bit hacky but works okay.
                // The tolerance is in miles, the same unit CalculateDistance returns. Close in, a
                // tap must land within 0.1 mile of a route point. Once the visible radius is over
                // 15 miles it may land within 0.5 mile, because a finger covers much more ground
                // when zoomed out.
                var detectTouchAmount = 0.1;
                if (distDeg > 15)
                    detectTouchAmount = 0.5;
                // If the tap misses every route by more than the tolerance, the widths reset above
                // still stand, so every line is back to normal, no popup shows and nothing stays
                // selected.
                if (closestRoute.Item2 < detectTouchAmount)
                {
                    // Tapping the route that is already highlighted toggles it off, so a second
                    // tap on the same section clears both the highlight and the popup.
                    if (closestRoute.Item1 == _selectedPolyline)
                    {
                        _selectedPolyline = null;
                        closestRoute.Item1.StrokeWidth = 5;
                        showPopup("");
                    }
                    else
                    {
                        _selectedPolyline = closestRoute.Item1;
                        closestRoute.Item1.StrokeWidth = 10;
                        // _parts and _polylines are filled in the same loop in the same order, so
                        // the polyline index from GetClosestPolyLineAndDistance also finds the
                        // matching part and its message.
                        showPopup(_parts[closestRoute.Item3]
                            .M); //if the user has touched the route between our mininum detection then we show a popup warning why the section was highlighted
                    }
                }
                else
                    _selectedPolyline = null;
            }
            catch (Exception err)
            {
                 Crashes.TrackError(err);
            }
        }

        //This function calculates the minimum distance between the routes clicked in the map and the user's touch on the map
        //So the user doesn't have to perfectly touch the route, we calculate the minimum distance between their touch and the route and if this is smaller than the mmininum required
        //we highlight the route thats closest to their touch
        private Tuple<Polyline, double, int> GetClosestPolyLineAndDistance(double lat, double lon)
        {
            // With no polylines, this empty line is returned with a distance of Double.MaxValue,
            // which never passes the tap tolerance, so nothing is selected.
            var closestPolyLine = new Polyline();
            var closestDistance = Double.MaxValue;

            var indexPolyline = 0;
            var closestIndexPolyline = 0;
            foreach (var line in _polylines)
            {
                // Only the recorded points are measured, not the segments between them. A tap
                // beside the middle of a long straight segment is therefore measured to its
                // nearest end point.
                foreach (var position in line.Geopath)
                {
                    var distance = CalculateDistance(lat, lon, position.Latitude, position.Longitude);
                    // The comparison is strict, so when two points are equally close the first
                    // polyline in list order wins.
                    if (distance < closestDistance)
                    {
                        System.Console.WriteLine($"Distance was {closestDistance} but is now {distance}");
                        closestPolyLine = line;
                        closestDistance = distance;
                        closestIndexPolyline = indexPolyline;
                    }
                }

                // The index counts polylines, not points, so it stays in step with the positions
                // in _parts.
                indexPolyline++;
            }

            return Tuple.Create(closestPolyLine, closestDistance, closestIndexPolyline);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
            {
                { "name", "Journey Page" }
            });
            // The map was let go when the page disappeared; coming back takes it up and draws the
            // journey again.
            if (nativeMap == null)
            {
                nativeMap = this.FindByName<Map>("nativeMap");
                if (App.AppViewModel.UseNativeMap)
                    drawPolylines();
                else
                    LoadMaps();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            //reset our map
            nativeMap.MapElements.Clear(); //have to clear all the markers and lines before leaving the page
            vm.Infringements?.Clear();
            nativeMap = null;
        }


        //KEEP the WebView exactly as it is.
        //The app crashes with Markers enabled on iOS.  For some reason a Dictionary Array Inconsistency error occurs.
        //Our dictionary array only has 5 items in it.
        //MkMapView interface should not be called before the WebKit version is available.  Check if the version is available and fail gracefully.
        //-[MkMapView _webKitVersion]
        //0x01f3a744e
        //System.InvalidOperationException: Dictionary Array Inconsistency
        //Array size: 5
        //Inconsistency: 0x19 u 0x1

        //It seems to work okay with the polylines disabled.  So, we have to leave things as they are.  The native HTML is much better looking than the native maps view.
        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            LoadMaps();
        }

        private async void LoadMaps()
        {
            try
            {
                //the webview is much higher default x zoom on pre Andriod (4-7) so we need to fix that
                var fudgeZoom = false;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Only the major version is read, so "7.1.2" gives 7 and turns on the zoom
                    // fix. A version string that does not parse leaves the fix off.
                    if (int.TryParse(DeviceInfo.VersionString.Split('.')[0], out var centreIndex))
                    {
                        if (centreIndex < 8)
                            fudgeZoom = true;
                    }
                }

                //set the map to map mode
                if (fudgeZoom)
                {
                    await webView.EvaluateJavaScriptAsync("runMaps(true, true)");
                }
                else
                {
                    await webView.EvaluateJavaScriptAsync("runMaps(false, true)");
                }

                //add the journey
                await vm.LoadJourney(vm.SelectedJourney);

                var journey = vm.SingleJourney;
                // The page may already have gone by the time LoadJourney returns.
                if (webView != null) // So JavaScript won't run if the View has been destroyed. Prevents missing JavaScriptCallback
                {
                    await webView.EvaluateJavaScriptAsync("addLines(" + journey + ")");
                }

                //then find our warnings
                var theJourney = JsonConvert.DeserializeObject<ConvertedJourney>(journey);
                // Index is each part's position in the full list, not its position among the
                // warnings. showSection and _polylines both rely on this when a warning is chosen
                // from the list.
                for (var index = 0; index < theJourney.Pt.Count; index++)
                {
                    theJourney.Pt[index].Index = index;
                    theJourney.Pt[index].JourneyId = vm.SelectedJourney.Id;
                }

                // Any part whose colour is not exactly "green" is listed as a warning, including
                // orange, red and any other value.
                var warnings = theJourney.Pt.Where(x => x.C != "green").ToList();
                vm.Infringements = new System.Collections.ObjectModel.ObservableCollection<Pt>(warnings);
                vm.InfringementsCount = vm.Infringements.Count;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Busy is cleared whether or not loading succeeded, so the overlay never stays stuck
            // over the map.
            vm.IsBusy = false;
        }

        private void LookForWarnings()
        {
        }

        //shows a warning popup
        private void showPopup(string msg)
        {
            
            var popupText = msg;
            
            // A popup that is already showing is hidden first, so new text always animates in from
            // small scale.
            if (popupFrame.IsVisible)
            {
                popupFrame.ScaleTo(0.1, 250, Easing.BounceOut);
                popupFrame.IsVisible = false;
            }
            
            // An empty message only hides the popup, which is how callers clear it.
            if (popupText != "")
            {
                popupFrame.IsVisible = true;
                popupLabel.Text = popupText;
                // The scale is set to 0.1 before the animation so it always grows from small, even
                // right after a shrink was started.
                popupFrame.Scale = 0.1;
                popupFrame.ScaleTo(1, 500, Easing.BounceOut);
            }
        }

        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Links to msg.htm are requests from the map page to show a popup, not real page
            // loads. They are cancelled below so the web view stays on the map, while every other
            // navigation goes ahead.
            if (e.Url.ToString().Contains("msg.htm?"))
            {
                var popupText = "";
                // Parameters are split at '&' and each one at its first '='. Only "msg" sets the
                // text, and an absent msg leaves the text empty, so any visible popup is simply
                // hidden.
                var c = e.Url.ToString().Split('?')[1].Split('&');
                foreach (var s in c)
                {
                    var ss = s.Split('=');
                    if (ss[0] == "msg")
                        popupText = System.Web.HttpUtility.UrlDecode(ss[1]).Replace("%u2013", "-");
                    if (ss[0] == "color")
                    {
                        var color = ss[1];
                    }
                }
                
                if (popupFrame.IsVisible)
                {
                    popupFrame.ScaleTo(0.1, 250, Easing.BounceOut);
                    popupFrame.IsVisible = false;
                }
                
                if (popupText != "")
                {
                    popupFrame.IsVisible = true;
                    popupLabel.Text = popupText;
                    popupFrame.Scale = 0.1;
                    popupFrame.ScaleTo(1, 500, Easing.BounceOut);

                }
                e.Cancel = true;
            }
            else
                e.Cancel = false;
        }

        private async void BtnMap_OnClicked(object sender, EventArgs e)
        {
            //remove any alerts on screen
            if (popupFrame.IsVisible)
            {
                popupFrame.ScaleTo(0.1, 250, Easing.BounceOut);
                popupFrame.IsVisible = false;
            }

            // This clears any section highlighted in the web map before the view switches.
            await webView.EvaluateJavaScriptAsync("clearSelection()");

            if (sender == btnInfraction)
            {
                // The list source is attached when the list is opened, so it shows the warnings as
                // they are at that moment.
                BindableLayout.SetItemsSource(InfractionList, vm.Infringements);
                vm.State = "INFRACTION";
            }

            if (sender == btnMap)
            {
                vm.State = "MAP";
            }
        }

        private async void ExecuteInfringementClick(object obj)
        {
            var thewarning = obj as Pt;
            vm.State = "MAP";
            if (!App.AppViewModel.UseNativeMap)
            {
                await webView.EvaluateJavaScriptAsync($"showSection({thewarning.Index})");
            }
            else
            {
                // Index is taken from the full part list, which matches the order of _polylines,
                // so this centres on exactly that section.
                centerMap(_polylines[thewarning.Index].Geopath.ToList());
            }
        }

        private async void InfractionList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var theWarning = e.SelectedItem;
            ExecuteInfringementClick(theWarning);

            try
            {
                ((ListView) sender).SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }

        private void InfractionList_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // ItemTapped fires even when the row is already selected, so a repeat tap still moves
            // to the section.
            var theWarning = e.Item; //e.Item gets it even if they don't actively select it
            ExecuteInfringementClick(theWarning);
        }

        //loads the maps from native-land.  stores tracks in an array.  draws each track
        async Task<bool> LoadNativeMaps()
        {
            try
            {
                if (!App.AppViewModel.UseNativeMap)
                {
                    webView.IsVisible = true;
                    nativeMap.IsVisible = false;
                    //MkMapview creates a crash due to the interaction between native code and hwv
                    // It does not appear able to use UrlWebViewSource, that why we hardcoded url
                    filePathUrl = Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "mapPage.html");
                    // The busy overlay stays up until LoadMaps finishes, which it only starts once
                    // the page has navigated.
                    vm.IsBusy = true;
                    webView.Source = filePathUrl;


                    // These handlers are attached only in web mode, so the msg.htm handling never
                    // runs for the native map.
                    webView.Navigated += WebView_Navigated;
                    webView.Navigating += WebView_OnNavigating;
                }
                else
                {
                    nativeMap.IsVisible = true;
                    webView.IsVisible = false;
                    //we're using the native map here as the route on the map viewer is not suitable for touching or looking at the lap infringment details
                    nativeMap.MapClicked += NativeMapOnMapClicked;
                    //go off and generate the polylines
                    drawPolylines();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return true;
        }


        //draws each part of the journey as a coloured line on the native map
        async void drawPolylines()
        {
            try
            {
                await vm.LoadJourney(vm.SelectedJourney);
                var journey = vm.SingleJourney;
                _positions = new List<Position>();
                _polylines = new List<Polyline>();
                _parts = new List<Pt>();
                var theJourney = JsonConvert.DeserializeObject<ConvertedJourney>(journey);

                var warnings = theJourney.Pt.Where(x => x.C != "green").ToList();
                vm.Infringements = new System.Collections.ObjectModel.ObservableCollection<Pt>(warnings);
                vm.InfringementsCount = vm.Infringements.Count;

                for (var index = 0; index < theJourney.Pt.Count; index++)
                {
                    var thePart = theJourney.Pt[index];
                    thePart.Index = index;
                    _parts.Add(thePart);

                    // PrimaryColor is used when the colour value is not green, orange or red. A
                    // part with E set is always gray, whatever its colour.
                    var color = (Color) Application.Current.Resources["PrimaryColor"];
                    if (thePart.E)
                        color = Color.Gray;
                    else
                    {
                        switch (thePart.C)
                        {
                            case "green":
                                color = Color.Green;
                                break;
                            case "orange":
                                color = Color.Orange;
                                break;
                            case "red":
                                color = Color.Red;
                                break;
                        }
                    }

                    var polyLine = new Polyline()
                    {
                        StrokeWidth = 5,
                        StrokeColor = color
                    };

                    foreach (var part in thePart.P)
                    {
                        var position = new Position(part.La, part.Lo);
                        // Every point of every part is collected here so centerMap can fit the
                        // whole journey.
                        _positions.Add(position);
                        polyLine.Geopath.Add(position);
                    }

                    _polylines.Add(polyLine);
                    // Polylines go on the map in part order. Tap lookup and list navigation both
                    // rely on that order.
                    nativeMap.MapElements.Add(polyLine);
                }

                await centerMap();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                DependencyService.Get<IMessage>().ShortAlert("There is a problem showing this map.  Please try again later.");
                // Busy is cleared here only on failure. Native loading never sets it in the code
                // shown.
                vm.IsBusy = false;
            }
        }

        //zoom the map to fit the points we have found in our route
        async Task<bool> centerMap([CanBeNull] List<Position> positions = null)
        {
            try
            {
                // Without an argument the whole journey is fitted. With a single section's points,
                // only that section is fitted.
                if (positions == null)
                    positions = _positions;

                // An empty position list leaves the map where it is and reports false.
                if (positions.Count == 0)
                    return false;

                //find the extreme points of our map based markers... so we can zoom out our map to fit them
                var minLatitude = positions.Min(p => p.Latitude);
                var maxLatitude = positions.Max(p => p.Latitude);
                var minLongitude = positions.Min(p => p.Longitude);
                var maxLongitude = positions.Max(p => p.Longitude);

                //work out the center
                var centerLat = (minLatitude + maxLatitude) / 2;
                var centerLon = (minLongitude + maxLongitude) / 2;

                //zoom into the centre quickly... then zoom out to fit the map...
                //this means our animation is faster.
                nativeMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centerLat, centerLon),
                    Distance.FromKilometers(50)));
                // The span is 1.2 times the route's extent, which leaves a margin around it. For
                // example, latitudes from 51.50 to 51.60 give a span of 0.12 degrees, centred on
                // 51.55.
                nativeMap.MoveToRegion(new MapSpan(new Position(centerLat, centerLon), Math.Abs(maxLatitude - minLatitude) * 1.2, Math.Abs(maxLongitude - minLongitude) * 1.2));

                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        private double CalculateDistance(double point1Lat, double point1Lon, double point2Lat, double point2Lon)
        {
            var p1 = new Location(point1Lat, point1Lon);
            var p2 = new Location(point2Lat, point2Lon);
            return Location.CalculateDistance(p1, p2, DistanceUnits.Miles);
        }


        //fired when the map's size changes - shows the map view button while the user is zoomed in closer than the initial zoom level
        private void NativeMap_OnSizeChanged(object sender, EventArgs e)
        {
            if (nativeMap.VisibleRegion == null)
                return;
            // While InitialZoomLevel is zero there is no reference zoom, so the view button is
            // left as it is.
            if (InitialZoomLevel == 0)
                return;
            // The button shows only while the visible radius, in miles, is smaller than
            // InitialZoomLevel.
            if (nativeMap.VisibleRegion.Radius
                    .Miles <
                InitialZoomLevel
            )
            {
                btnChangeView.IsVisible = true;
                btnChangeView.IsEnabled = true;
            }
            else
            {
                btnChangeView.IsVisible = false;
                btnChangeView.IsEnabled = false;
            }
        }

        //switches between hybrid satellite and street map
        private void BtnChangeView_OnClicked(object sender, EventArgs e)
        {
            // Any type other than Hybrid switches to Hybrid, so the first tap always goes to
            // satellite. The button text names the view the next tap will show.
            if (nativeMap.MapType != MapType.Hybrid)
            {
                btnChangeView.Text = "Street View";
                nativeMap.MapType = MapType.Hybrid;
            }
            else
            {
                btnChangeView.Text = "Satellite View";
                nativeMap.MapType = MapType.Street;
            }
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Each template grid's BindingContext is the Pt it displays, so the tap resolves to
            // that warning.
            var theWarning = ((Grid) sender).BindingContext as Pt;
            ExecuteInfringementClick(theWarning);
        }
    }
}
