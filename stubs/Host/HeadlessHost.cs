// Stand-in for the Android head, which can't run here: it starts the app the way the head would,
// does a renderer's part (realizes shell content and list items, sends appearing, answers alerts,
// raises WebView navigations and runs their JavaScript nowhere) and takes typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using jalvivo;
using jalvivo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Host
{
    public class HostOptions
    {
        public string DataFolder = Path.Combine(Path.GetTempPath(), "jalvivo-host");
        public string Server;
        public bool TestMode;
        public bool MockMode;
        public int QuietMilliseconds = 100;
    }

    public class HeadlessHost
    {
        public readonly MainThread MainThread = new MainThread();
        public readonly List<string> Reports = new List<string>();
        public PlatformInterfaces Platform { get; private set; }
        public App App { get; private set; }

        readonly HostOptions options;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<ActionSheetArguments> actionSheets = new List<ActionSheetArguments>();
        readonly ConditionalWeakTable<CarouselView, object> scrolled = new ConditionalWeakTable<CarouselView, object>();
        readonly ConditionalWeakTable<WebView, string> webViews = new ConditionalWeakTable<WebView, string>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        Page shownPage;
        Page shownMain;
        System.Threading.SynchronizationContext previousContext;

        public HeadlessHost(HostOptions options)
        {
            this.options = options;
        }

        /// <summary>What the head does before and when it creates the app.</summary>
        public void Start()
        {
            Directory.CreateDirectory(options.DataFolder);
            // The phone's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            previousContext = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(MainThread);
            Device.PlatformServices = new PlatformServices(MainThread, Report, options.DataFolder);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore(options.DataFolder));
            Platform = new PlatformInterfaces(Report, Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "Assets")));
            DependencyService.RegisterSingleton<IMessage>(Platform);
            DependencyService.RegisterSingleton<IFluxPushRegistration>(Platform);
            DependencyService.RegisterSingleton<INotificationCheckerService>(Platform);
            DependencyService.RegisterSingleton<IBaseUrl>(Platform);
            Xamarin.Essentials.DeviceStandIn.DataFolder = options.DataFolder;
            Xamarin.Essentials.DeviceStandIn.Requested += RecordDevice;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                alerts.Add(alert);
                Report($"[Alert] {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) =>
            {
                actionSheets.Add(sheet);
                Report($"[Choose] {sheet.Title}: {string.Join(" | ", sheet.Buttons)} [{sheet.Cancel}]");
            });

            MessagingCenter.Subscribe<AppShell>(this, "getToken", shell => Report("[Push] token requested"));

            if (options.Server != null)
                PointAt(options.Server);
            App.TestMode = options.TestMode;
            App.MockMode = options.MockMode;
            App = new App();
            Settle();
        }

        /// <summary>Lets go of the app's messages, so that a later host in this process is the only one.</summary>
        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<AppShell>(this, "getToken");
            Xamarin.Essentials.DeviceStandIn.Requested -= RecordDevice;
            System.Threading.SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>Points every address the app calls at the stand-in server.</summary>
        public static void PointAt(string server)
        {
            server = server.TrimEnd('/');
            AppConstants.baseURI = server + "/";
            AppConstants.ContentAPIUrl = server;
            AppConstants.DVLAUrl = server + "/vehicle-enquiry/v1/vehicles";
            AppConstants.NewsPageUrl = server + "/staticpages/fluxnews.html";
            AppConstants.RSSFeedUrl = server + "/learner-drivers/feed/";
        }

        void Report(string line)
        {
            Record(line);
            Console.WriteLine(line);
        }

        void Record(string line)
        {
            lock (Reports)
                Reports.Add(line);
        }

        /// <summary>The device stand-in prints its requests itself; they are kept for the tests.</summary>
        void RecordDevice(string request) => Record("[Device] " + request);

        /// <summary>
        /// Runs the UI thread until it is idle, then does what a renderer would for what is now
        /// on screen, until that too causes no more work.
        /// </summary>
        public void Settle()
        {
            for (int round = 0; round < 20; round++)
            {
                if (MainThread.Pump(options.QuietMilliseconds, () => HasQuestion))
                    Report("[Host] the app is still busy");
                if (!Render())
                    return;
            }
        }

        bool Render()
        {
            var main = Application.Current?.MainPage;
            var changed = false;
            if (main != shownMain)
            {
                shownMain = main;
                if (main != null)
                    Attach(main);
                main?.SendAppearing();
                changed = true;
            }

            var page = CurrentPage;
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                if (page != null)
                    Attach(page);
                page?.SendAppearing();
                changed = true;
            }

            if (page != null)
            {
                foreach (var webView in Tree(page).OfType<WebView>())
                    changed |= Load(webView);
                foreach (var carousel in Tree(page).OfType<CarouselView>().Where(c => !scrolled.TryGetValue(c, out _)))
                {
                    // A carousel shows the item at its position; scrolling moves the position.
                    scrolled.Add(carousel, null);
                    // Position and current item are only set here, with no scrolling or animation.
                    // Android's carousel renderer changes them as the user scrolls.
                    carousel.PositionChanged += (sender, e) => carousel.CurrentItem = Items(carousel).ElementAtOrDefault(e.CurrentPosition);
                    carousel.ScrollToRequested += (sender, e) => carousel.Position = e.Mode == ScrollToMode.Position ? e.Index : Items(carousel).ToList().IndexOf(e.Item);
                }
            }
            return changed;
        }

        /// <summary>A page on screen has a renderer, so its alerts and questions are sent.</summary>
        static void Attach(Page page)
        {
            // The page is marked as having a renderer, but no native view is created and no layout
            // is done. On Android this flag is set when the renderer is made.
            page.IsPlatformEnabled = true;
        }

        /// <summary>The page on screen: a modal page, else the top of the shell's stack.</summary>
        public Page CurrentPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                if (main == null)
                    return null;
                if (main.Navigation.ModalStack.Count > 0)
                    return main.Navigation.ModalStack.Last();
                if (!(main is Shell shell))
                    return main;
                var section = shell.CurrentItem?.CurrentItem;
                if (section == null)
                    return null;
                if (section.Stack.Count > 1)
                    return section.Stack.Last();
                return section.CurrentItem == null ? null : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            }
        }

        /// <summary>A WebView gets a JavaScript runner that runs nothing, and its source is loaded.</summary>
        bool Load(WebView webView)
        {
            var url = webView.Source is UrlWebViewSource u ? u.Url : webView.Source is HtmlWebViewSource h ? h.BaseUrl ?? "file:///android_asset/" : null;
            if (url == null)
                return false;
            if (webViews.TryGetValue(webView, out var loaded) && loaded == url)
                return false;
            if (loaded == null)
            {
                // JavaScript sent to this WebView is only logged, cut to its first 120 characters,
                // and its result is always null. The Android renderer runs the script in the page
                // and returns the result it gives.
                webView.EvaluateJavaScriptRequested += script =>
                {
                    Report($"[JavaScript] {(script.Length > 120 ? script.Substring(0, 120) + "..." : script)}");
                    return Task.FromResult<string>(null);
                };
            }
            webViews.AddOrUpdate(webView, url);
            Navigate(webView, url);
            return true;
        }

        void Navigate(WebView webView, string url)
        {
            // Navigating and then Navigated are raised at once, and the result is always Success
            // unless a handler cancels. No page is fetched. The Android renderer raises Navigated
            // only after the page has loaded, and it can report a failure.
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, webView.Source, url);
            webView.SendNavigating(navigating);
            if (!navigating.Cancel)
                webView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, url, WebNavigationResult.Success));
        }

        #region Reading the screen

        /// <summary>Every visible element under one, with list items realized as a renderer would.</summary>
        IEnumerable<Element> Tree(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in Children(element))
                foreach (var item in Tree(child))
                    yield return item;
        }

        IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView listView:
                    // Every cell of the list is realized at once, including group headers when
                    // grouping is on. Android's list renderer creates cells only for the rows in
                    // view.
                    return new[] { listView.Header, listView.Footer }.OfType<Element>().Concat(Cells(listView).Select(c => c.cell));
                case CarouselView carousel:
                    var current = Items(carousel).Skip(carousel.Position).Take(1);
                    return current.Select(item => (Element)ItemView(carousel, item)).Where(v => v != null);
                case ItemsView itemsView:
                    // Every item gets a view the first time the list is walked, and that view is
                    // kept for reuse. Android's recycler creates views only for the items in view
                    // and reuses them as it scrolls.
                    return Items(itemsView).Select(item => (Element)ItemView(itemsView, item)).Where(v => v != null);
                case TableView table:
                    return table.Root.SelectMany(section => section).Cast<Element>();
                case ViewCell viewCell:
                    return viewCell.View == null ? Enumerable.Empty<Element>() : new Element[] { viewCell.View };
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        static IEnumerable<object> Items(ItemsView itemsView) => (itemsView.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        IEnumerable<(Cell cell, int group, int index)> Cells(ListView listView)
        {
            var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (int i = 0; i < templated.Count; i++)
                    yield return (templated[i], -1, i);
                yield break;
            }
            for (int g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                yield return (group.HeaderContent, g, -1);
                for (int i = 0; i < group.Count; i++)
                    yield return (group[i], g, i);
            }
        }

        View ItemView(ItemsView itemsView, object item)
        {
            var views = itemViews.GetOrCreateValue(itemsView);
            if (views.TryGetValue(item, out var view))
                return view;
            var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
            view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            views[item] = view;
            return view;
        }

        /// <summary>The current page as text, one element a line.</summary>
        public string Show()
        {
            Settle();
            var page = CurrentPage;
            if (page == null)
                return "(nothing on screen)";
            var names = Names(page);
            var text = new StringBuilder();
            text.AppendLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)} ==");
            foreach (var toolbarItem in page.ToolbarItems)
                text.AppendLine($"[{toolbarItem.Text ?? names.GetValueOrDefault(toolbarItem) ?? "toolbar item"}]");
            Write(page, 0, names, text);
            return text.ToString().TrimEnd();
        }

        void Write(Element element, int depth, Dictionary<Element, string> names, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var line = Describe(element, names);
            if (!string.IsNullOrWhiteSpace(line))
            {
                text.Append(' ', depth * 2).AppendLine(line.Replace("\n", "\n" + new string(' ', depth * 2)));
                depth++;
            }
            foreach (var child in Children(element))
                Write(child, depth, names, text);
        }

        string Describe(Element element, Dictionary<Element, string> names)
        {
            var name = names.GetValueOrDefault(element);
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Page _:
                    return null;
                case Label label:
                    return LabelText(label);
                case Button button:
                    return $"[{button.Text ?? name}]{disabled}";
                case ImageButton _:
                    return $"[{name ?? "image button"}]{disabled}";
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    return $"{name ?? placeholder}: [{input.Text}]{(string.IsNullOrEmpty(input.Text) && placeholder != null ? " " + placeholder : "")}{disabled}";
                case Switch toggle:
                    return $"{name}: ({(toggle.IsToggled ? "on" : "off")})";
                case CheckBox check:
                    return $"{name}: ({(check.IsChecked ? "x" : " ")})";
                case RadioButton radio:
                    return $"({(radio.IsChecked ? "o" : " ")}) {radio.Content}";
                case Picker picker:
                    return $"{name ?? picker.Title}: <{(picker.SelectedItem == null ? "" : picker.ItemDisplayBinding == null ? picker.SelectedItem : picker.Items.ElementAtOrDefault(picker.SelectedIndex))}> ({string.Join(" | ", picker.Items)})";
                case Slider slider:
                    return $"{name}: {slider.Value:0.##} ({slider.Minimum}-{slider.Maximum})";
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case WebView webView:
                    return "WebView: " + (webView.Source is UrlWebViewSource url ? url.Url : Shorten(StripTags((webView.Source as HtmlWebViewSource)?.Html), 300));
                case TextCell cell:
                    return string.IsNullOrEmpty(cell.Detail) ? cell.Text : $"{cell.Text}: {cell.Detail}";
                case SwitchCell cell:
                    return $"{cell.Text}: ({(cell.On ? "on" : "off")})";
                case SwipeView swipe:
                    return string.Join(" ", SwipeItems(swipe).Select(i => $"[swipe: {i.Text}]"));
                case Map _:
                case View _ when IsStandIn(element):
                    return element.ToString();
                default:
                    return null;
            }
        }

        static string LabelText(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static IEnumerable<SwipeItem> SwipeItems(SwipeView swipe) => swipe.LeftItems.Concat(swipe.RightItems).OfType<SwipeItem>();

        static bool IsStandIn(Element element)
        {
            var assembly = element.GetType().Assembly.GetName().Name;
            return assembly != "Xamarin.Forms.Core" && assembly != "jalvivo" && element.GetType().ToString() != element.ToString();
        }

        static string StripTags(string html) => html == null ? "" : System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " "), @"\s+", " ").Trim();

        static string Shorten(string text, int length) => text.Length > length ? text.Substring(0, length) + "..." : text;

        /// <summary>The x:Name of each named element: the fields of the page and of its own controls.</summary>
        Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            foreach (var owner in Tree(page).Where(e => e.GetType().Assembly.GetName().Name == "jalvivo"))
            {
                foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named && !names.ContainsKey(named))
                        names[named] = field.Name;
                }
            }
            return names;
        }

        /// <summary>The visible element with this name or text, or with a text that starts with it.</summary>
        Element Find(string target)
        {
            var page = CurrentPage ?? throw new InvalidOperationException("Nothing on screen.");
            var names = Names(page);
            var elements = Tree(page).Concat(page.ToolbarItems).ToList();
            string Text(Element e) => e is Label l ? LabelText(l)
                : e is Button b ? b.Text : e is TextCell c ? c.Text : e is SwitchCell s ? s.Text : e is MenuItem m ? m.Text
                : e is RadioButton r ? r.Content?.ToString() : e is InputView i ? (i as Entry)?.Placeholder : null;
            return elements.FirstOrDefault(e => names.GetValueOrDefault(e) == target)
                ?? elements.FirstOrDefault(e => string.Equals(Text(e)?.Trim(), target, StringComparison.OrdinalIgnoreCase))
                ?? elements.FirstOrDefault(e => Text(e)?.Trim().StartsWith(target, StringComparison.OrdinalIgnoreCase) == true)
                ?? elements.FirstOrDefault(e => e is SwipeView sv && SwipeItems(sv).Any(i => i.Text == target))
                ?? throw new InvalidOperationException($"Nothing called \"{target}\" on screen.");
        }

        #endregion

        #region Commands

        /// <summary>Runs one typed command and returns what it shows.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            var command = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (command)
                {
                    case "show": return Show();
                    case "menu": return Menu();
                    case "open": Open(rest); break;
                    case "tap": Tap(rest); break;
                    case "type": Type(rest); break;
                    case "enter": ((IEntryController)Find(rest)).SendCompleted(); break;
                    case "pick": Pick(rest); break;
                    case "toggle": Toggle(rest); break;
                    case "answer": Answer(rest); break;
                    case "back": Back(); break;
                    case "push": var (type, message) = Split(rest); (Application.Current.MainPage as IFluxShell)?.AddMessage(message, type); break;
                    case "token": (Application.Current.MainPage as IFluxShell)?.AddToken(rest); break;
                    case "maptap": MapTap(rest); break;
                    case "navigate": var web = Tree(CurrentPage).OfType<WebView>().First(); Navigate(web, rest); break;
                    case "help": return "show | menu | open <route or title> | tap <text or name> | type <field> <text> | enter <field> | pick <picker> <item> | toggle <name> | answer <button> | back | push <type> <message> | token <token> | maptap <lat> <lon> | navigate <url> | quit";
                    default: return $"Unknown command \"{command}\" (try help).";
                }
                return Show();
            }
            catch (Exception e)
            {
                Settle();
                return "! " + e.GetBaseException().Message;
            }
        }

        /// <summary>The first word, or the first "quoted words", and the rest.</summary>
        static (string first, string rest) Split(string text)
        {
            if (text.StartsWith("\"") && text.IndexOf('"', 1) > 0)
                return (text.Substring(1, text.IndexOf('"', 1) - 1), text.Substring(text.IndexOf('"', 1) + 1).Trim());
            var parts = text.Split(' ', 2);
            return (parts[0], parts.Length > 1 ? parts[1] : "");
        }

        string Menu()
        {
            Settle();
            if (!(Application.Current.MainPage is Shell shell))
                return "(no menu)";
            var text = new StringBuilder();
            foreach (var item in shell.Items.Where(i => i.IsVisible && Shell.GetFlyoutItemIsVisible(i)))
                foreach (var content in item.Items.SelectMany(s => s.Items))
                    text.AppendLine($"{content.Title} ({content.Route})");
            return text.ToString().TrimEnd();
        }

        void Run(Func<Task> action)
        {
            var task = action();
            Settle();
            if (task.IsFaulted)
                throw task.Exception.InnerException;
        }

        /// <summary>Runs the UI thread until the app's task is done, and gives its result.</summary>
        public T Wait<T>(Task<T> task)
        {
            while (!task.IsCompleted)
                Settle();
            return task.GetAwaiter().GetResult();
        }

        void Open(string target)
        {
            var shell = Shell.Current ?? throw new InvalidOperationException("No shell.");
            var content = shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)
                .FirstOrDefault(c => c.Route == target || string.Equals(c.Title, target, StringComparison.OrdinalIgnoreCase));
            Run(() => shell.GoToAsync(content != null ? "//" + content.Route : target));
        }

        void Tap(string target)
        {
            var element = Find(target);
            if (element is SwipeView swipe)
            {
                SwipeItems(swipe).First(i => i.Text == target).OnInvoked();
                Settle();
                return;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                switch (e)
                {
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        Settle();
                        return;
                    case ImageButton imageButton:
                        ((IButtonController)imageButton).SendClicked();
                        Settle();
                        return;
                    case MenuItem menuItem:
                        ((IMenuItemController)menuItem).Activate();
                        Settle();
                        return;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        Settle();
                        return;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        Settle();
                        return;
                    case Cell cell when cell.Parent is ListView listView:
                        var (_, group, index) = Cells(listView).First(c => c.cell == cell);
                        if (group < 0)
                            listView.NotifyRowTapped(index, cell);
                        else
                            listView.NotifyRowTapped(group, index, cell);
                        Settle();
                        return;
                    case Cell cell:
                        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
                        Settle();
                        return;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            recognizer.SendTapped(view);
                        Settle();
                        return;
                    case View view when view.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None:
                        items.SelectedItem = view.BindingContext;
                        Settle();
                        return;
                }
            }
            throw new InvalidOperationException($"\"{target}\" can't be tapped.");
        }

        void Type(string text)
        {
            var (field, value) = Split(text);
            ((InputView)Find(field)).Text = value;
            Settle();
        }

        void Pick(string text)
        {
            var (name, item) = Split(text);
            var picker = (Picker)Find(name);
            var index = picker.Items.IndexOf(item);
            if (index < 0)
                throw new InvalidOperationException($"\"{item}\" is not in {name}.");
            picker.SelectedIndex = index;
            Settle();
        }

        void Toggle(string name)
        {
            var element = Find(name);
            if (element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (element is SwitchCell cell)
                cell.On = !cell.On;
            else
                ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
            Settle();
        }

        void Answer(string button)
        {
            if (alerts.Count > 0)
            {
                var alert = alerts[0];
                alerts.RemoveAt(0);
                // Any text other than the Accept button's, compared without regard to case,
                // answers the alert as if Cancel were pressed. A real dialog can only be answered
                // with one of its own buttons.
                alert.SetResult(string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
            }
            else if (actionSheets.Count > 0)
            {
                var sheet = actionSheets[0];
                actionSheets.RemoveAt(0);
                // Whatever text is given becomes the action sheet's result, even text that is not
                // one of its buttons. A real action sheet returns only the text of a button that
                // was pressed.
                sheet.SetResult(button);
            }
            else
                throw new InvalidOperationException("No question is open.");
            Settle();
        }

        void Back()
        {
            var main = Application.Current.MainPage;
            if (main.Navigation.ModalStack.Count > 0)
                Run(() => main.Navigation.PopModalAsync());
            else if (main is Shell shell && shell.CurrentItem?.CurrentItem?.Stack.Count > 1)
                Run(() => shell.CurrentItem.CurrentItem.Navigation.PopAsync());
            else
                throw new InvalidOperationException("Nothing to go back to.");
        }

        void MapTap(string text)
        {
            var numbers = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
            var map = Tree(CurrentPage).OfType<Map>().First();
            map.SendMapClicked(new Position(numbers[0], numbers[1]));
            Settle();
        }

        /// <summary>Answers the open question, for a test that expects one.</summary>
        public bool HasQuestion => alerts.Count > 0 || actionSheets.Count > 0;

        #endregion
    }
}
