// Part of the host that stands in for the phone: the user's hands on the screen. It runs the host's
// commands (tap, type, back …) on the app's main thread, waits for the app to settle and prints
// what the screen shows. Program.Main feeds it standard input; tests call Run the same way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Services;
using Switch = Xamarin.Forms.Switch;

namespace QuadaFen.Host
{
    public partial class HostApp : IDisposable
    {
        readonly StringBuilder output = new StringBuilder();
        TextWriter realOut;

        /// <summary>The app's main thread.</summary>
        public MainLoop Loop { get; private set; }

        /// <summary>The platform's alert and action-sheet dialogs that are open.</summary>
        public Dialogs Dialogs { get; private set; }

        /// <summary>The browser behind the app's WebViews, and the phone's cookies.</summary>
        public WebViewStandIn Web { get; } = new WebViewStandIn();

        /// <summary>How long the main thread must stay idle (no post run, no HTTP request open or just ended) to count as settled.</summary>
        public int QuietMs { get; set; } = 150;

        /// <summary>The longest a command waits for the app to settle.</summary>
        public int SettleTimeoutMs { get; set; } = 30000;

        /// <summary>Set once `quit` ran or the app closed itself.</summary>
        public bool Quit { get; private set; }

        /// <summary>
        /// The platform's part of the start (Forms.Init): the main thread, Device's services and
        /// screen, the system resources, and the capture of standard output for Run's text.
        /// </summary>
        void StartPlatform()
        {
            realOut = Console.Out;
            Console.SetOut(new CaptureWriter(this));
            // The phone's language: the caller's, else (on a machine set to none) US English.
            var culture = CultureInfo.CurrentUICulture.Name.Length > 0 ? CultureInfo.CurrentUICulture : new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            HttpWatch.Start();
            Network.Start();
            Loop = new MainLoop();
            Loop.Faulted += e => Console.WriteLine("[crash] " + e);
            Loop.Invoke(() =>
            {
                Device.PlatformServices = new HostPlatformServices(Loop);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
                Dialogs = new Dialogs();
            });
        }

        /// <summary>
        /// What the platform does with the app it is given (LoadApplication) before the app
        /// starts: it shows the main page, and a renderer takes over each view as it comes on screen.
        /// </summary>
        void LoadApplication(Application app)
        {
            // The platform takes over each element as it comes on screen: in the app's tree, on a
            // modal page (Shell navigates to it) or in a popup.
            WatchTree(app);
            PopupNavigation.Instance.Pushed += (s, e) => WatchTree(e.Page);
            Screen.BrowserUrl = view => Web.Find(view)?.Url;
            if (app.MainPage is Shell shell)
            {
                shell.Navigated += (s, e) =>
                {
                    foreach (var modal in shell.Navigation.ModalStack)
                        WatchTree(modal);
                };
                WatchShell(shell);
            }
            app.MainPage?.SendAppearing();
        }

        /// <summary>
        /// Shell's renderers make the page of the ShellContent on screen when it comes up (the
        /// first time it is shown); Xamarin.Forms then sends it Appearing and raises Navigated.
        /// </summary>
        void WatchShell(Shell shell)
        {
            void Show()
            {
                if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    content.GetOrCreateContent();
            }
            void OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Shell.CurrentItem))
                    Loop.Post(Show);
            }
            shell.PropertyChanged += OnChanged;
            foreach (var item in shell.Items)
            {
                item.PropertyChanged += OnChanged;
                foreach (var section in item.Items)
                    section.PropertyChanged += OnChanged;
            }
            Show();
        }

        readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, object> watched = new System.Runtime.CompilerServices.ConditionalWeakTable<Element, object>();

        /// <summary>Renders the elements of root's tree, now and as they are added.</summary>
        void WatchTree(Element root)
        {
            if (watched.TryGetValue(root, out _))
                return;
            watched.Add(root, null);
            root.DescendantAdded += (s, e) => Render(e.Element);
            Render(root);
        }

        /// <summary>
        /// What a renderer does for the element and those below it: a page becomes
        /// platform-enabled (its alerts can show), a WebView gets the browser stand-in.
        /// </summary>
        void Render(Element element)
        {
            if (element is Page page)
                page.IsPlatformEnabled = true;
            if (element is MultiPage<Page> tabs && !watched.TryGetValue(tabs, out _))
            {
                watched.Add(tabs, null);
                WatchTabs(tabs);
            }
            if (element is WebView view)
                Web.Attach(view);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child);
        }

        /// <summary>
        /// A tabbed page's renderer shows the page of the tab chosen: on screen, the page left
        /// disappears and the one chosen appears (Xamarin.Forms leaves this to the platform).
        /// </summary>
        void WatchTabs(MultiPage<Page> tabs)
        {
            var shown = tabs.CurrentPage;
            tabs.CurrentPageChanged += (s, e) =>
            {
                var left = shown;
                shown = tabs.CurrentPage;
                if (Screen.CurrentPage() != shown)
                    return;
                left?.SendDisappearing();
                shown?.SendAppearing();
            };
        }

        /// <summary>Runs one command line and returns what it printed: lines the app wrote, then the screen.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "":
                    case "show":
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(rest));
                        break;
                    case "sleep":
                        OnMain(() => Application.Current.SendSleep());
                        if (rest.Length > 0)
                            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                        break;
                    case "resume":
                        OnMain(() => Application.Current.SendResume());
                        break;
                    case "quit":
                        Close();
                        return Take();
                    default:
                        OnMain(() => Do(command, rest));
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e is AggregateException a && a.InnerException != null ? a.InnerException.Message : e.Message));
            }
            if (Quit)
                return Take();
            Settle();
            return Take() + Loop.Invoke(Print);
        }

        /// <summary>What the screen shows: the page, the popups over it and any open dialog.</summary>
        public string Print()
        {
            var text = new StringBuilder(Screen.Print());
            Dialogs.Print(text);
            return text.ToString();
        }

        /// <summary>Waits until the main thread has been idle for QuietMs with no HTTP request open, or SettleTimeoutMs has passed.</summary>
        public void Settle()
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < SettleTimeoutMs)
            {
                if (Loop.IsQuiet(QuietMs) && HttpWatch.InFlight == 0 && HttpWatch.MsSinceLastChange >= QuietMs && !Loop.Invoke(ShowRows))
                    return;
                Thread.Sleep(10);
            }
        }

        /// <summary>Rows of a list that fit on the phone's screen (the first ones, before any scrolling).</summary>
        public int RowsOnScreen { get; set; } = 8;

        readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>> appeared = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>>();

        /// <summary>Raises ItemAppearing for each list row on screen that has not appeared yet; true if any did.</summary>
        bool ShowRows()
        {
            bool any = false;
            foreach (var listView in Screen.Shown().Select(s => s.Element).OfType<ListView>().ToList())
                any |= Appear(listView, RowsOnScreen - 1);
            return any;
        }

        /// <summary>Rows 0 to last of the list appear (those not yet shown), as when scrolled to row last.</summary>
        bool Appear(ListView listView, int last)
        {
            var items = Screen.Items(listView);
            var shown = appeared.GetOrCreateValue(listView);
            bool any = false;
            for (int i = 0; i <= last && i < items.Count; i++)
                if (items[i] != null && shown.Add(items[i]))
                {
                    listView.SendCellAppearing((Cell)Screen.Row(listView, i, items[i]));
                    any = true;
                }
            return any;
        }

        /// <summary>Runs action on the app's main thread and waits for it (not for what it starts).</summary>
        public void OnMain(Action action) => Loop.Invoke(action);

        public T OnMain<T>(Func<T> func) => Loop.Invoke(func);

        /// <summary>Lets an asynchronous step run on; a failure is printed as the phone would log it.</summary>
        static void Follow(Task task, string what)
        {
            task.ContinueWith(t => Console.WriteLine($"! {what}: {t.Exception.InnerException?.Message}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        void Do(string command, string rest)
        {
            var args = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, 2);
            if (Dialogs.IsOpen)
            {
                // A dialog takes every touch until it is answered.
                if (command == "tap")
                    Dialogs.Tap(rest);
                else if (command == "back")
                    Dialogs.Back();
                else
                    throw new ArgumentException("a dialog is open: tap one of its buttons, or back");
                return;
            }
            switch (command)
            {
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    Type(args[0], args.Length > 1 ? args[1] : "");
                    break;
                case "pick":
                    Pick(args[0], args[1]);
                    break;
                case "item":
                    var rowArgs = rest.Split(new[] { ' ' }, 3);
                    Item(rowArgs[0], int.Parse(rowArgs[1]), rowArgs.Length > 2 ? rowArgs[2] : null);
                    break;
                case "back":
                    Back();
                    break;
                case "pull":
                    Pull(rest);
                    break;
                case "goto":
                    Follow(Shell.Current.GoToAsync(rest), "goto");
                    break;
                case "web":
                    WebSubmit(rest);
                    break;
                case "outside":
                    TapOutside();
                    break;
                default:
                    if (!DoAppCommand(command, rest))
                        throw new ArgumentException("unknown command " + command);
                    break;
            }
        }

        static Element Find(string nameOrText)
        {
            return Screen.Find(nameOrText) ?? throw new ArgumentException($"nothing on screen is named or shows '{nameOrText}'");
        }

        /// <summary>A finger on the element: what the phone does for a tap on that kind of view.</summary>
        void Tap(string nameOrText)
        {
            var element = Screen.Find(nameOrText);
            if (element == null)
            {
                if (TapTab(nameOrText))
                    return;
                throw new ArgumentException($"nothing on screen is named or shows '{nameOrText}'");
            }
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new ArgumentException($"'{nameOrText}' is disabled");
            switch (element)
            {
                case Button _:
                case ImageButton _:
                    var button = (IButtonController)element;
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return;
                case SearchBar searchBar:
                    // The keyboard's search key.
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    return;
                case Entry entry:
                    // The keyboard's enter key.
                    ((IEntryController)entry).SendCompleted();
                    return;
            }
            // A span with a gesture takes the tap; else the tapped view or the nearest one above it
            // with one; else a link span on screen that shows the same text.
            if (TapSpan(element as Label, nameOrText))
                return;
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is View view && (Over(view) ?? view) is View touched && touched.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in touched.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(touched);
                    return;
                }
            if (TapSpan(Screen.LinkLabel(nameOrText), nameOrText))
                return;
            throw new ArgumentException($"'{nameOrText}' does not react to a tap");
        }

        /// <summary>Taps the label's span that shows text, if it has a tap gesture.</summary>
        static bool TapSpan(Label label, string text)
        {
            var span = label?.FormattedText?.Spans.FirstOrDefault(s => s.Text == text && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            if (span == null)
                return false;
            foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(label);
            return true;
        }

        /// <summary>A view with a tap gesture laid over this one in the same grid cell (added after it, so drawn on top): it takes the touch.</summary>
        static View Over(View view)
        {
            if (!(view.Parent is Grid grid))
                return null;
            bool Overlap(int a, int aSpan, int b, int bSpan) => a < b + bSpan && b < a + aSpan;
            var children = grid.Children.ToList();
            for (int i = children.Count - 1; i > children.IndexOf(view); i--)
            {
                var over = children[i];
                if (over.IsVisible && !over.InputTransparent && over.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                    && Overlap(Grid.GetRow(over), Grid.GetRowSpan(over), Grid.GetRow(view), Grid.GetRowSpan(view))
                    && Overlap(Grid.GetColumn(over), Grid.GetColumnSpan(over), Grid.GetColumn(view), Grid.GetColumnSpan(view)))
                    return over;
            }
            return null;
        }

        /// <summary>A tap on the dimmed background around the top popup: Rg.Plugins.Popup closes the popup if its CloseWhenBackgroundIsClicked allows it.</summary>
        void TapOutside()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? throw new ArgumentException("no popup is open");
            if (popup.CloseWhenBackgroundIsClicked)
                Follow(PopupNavigation.Instance.RemovePageAsync(popup), "outside");
        }

        /// <summary>A finger pulls the content down: the RefreshView or pull-to-refresh list on screen (the named one, else the first) refreshes, as its renderer does.</summary>
        void Pull(string name)
        {
            var element = name.Length > 0 ? Find(name) : Screen.Shown().Select(s => s.Element).FirstOrDefault(e => e is RefreshView || e is ListView list && list.IsPullToRefreshEnabled)
                ?? throw new ArgumentException("nothing on screen can be pulled to refresh");
            switch (element)
            {
                case RefreshView refresh:
                    ((IVisualElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                    return;
                case ListView list when list.IsPullToRefreshEnabled:
                    ((IListViewController)list).SendRefreshing();
                    return;
            }
            throw new ArgumentException($"'{name}' cannot be pulled to refresh");
        }

        /// <summary>A tab of the Shell's tab bar or of a tabbed page, by its title.</summary>
        bool TapTab(string title)
        {
            var page = Screen.CurrentPage();
            if (page?.Parent is MultiPage<Page> multi && multi.Children.FirstOrDefault(c => Screen.OneLine(c.Title) == title || c.Title?.Split('\n')[0] == title) is Page child)
            {
                multi.CurrentPage = child;
                return true;
            }
            if (Application.Current.MainPage is Shell shell && shell.CurrentItem?.Items.FirstOrDefault(s => s.Title == title) is ShellSection section)
            {
                Follow(shell.GoToAsync("//" + section.CurrentItem.Route), "tab");
                return true;
            }
            return false;
        }

        /// <summary>Typing into a field: it takes the focus, gets the text (TextChanged) and loses the focus.</summary>
        void Type(string name, string text)
        {
            var element = Find(name);
            var controller = (IVisualElementController)element;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            switch (element)
            {
                case InputView input:
                    input.Text = text;
                    break;
                default:
                    throw new ArgumentException($"'{name}' takes no text");
            }
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        void Pick(string name, string value)
        {
            switch (Find(name))
            {
                case Picker picker:
                    picker.SelectedIndex = int.Parse(value);
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ArgumentException($"'{name}' is no picker");
            }
        }

        /// <summary>
        /// A finger on a row (on the part of it that shows text, if given): the list is scrolled
        /// to it (each row up to it appears), then the nearest tap gesture takes the tap, as on the
        /// phone (without text: the row's outermost one); without one the list reports the tap.
        /// </summary>
        void Item(string name, int index, string text)
        {
            var list = Find(name);
            var items = Screen.Items(list);
            if (index < 0 || index >= items.Count)
                throw new ArgumentException($"'{name}' has {items.Count} rows");
            var item = items[index];
            var row = Screen.Row(list, index, item);
            var listView = list as ListView;
            if (listView != null)
                Appear(listView, index);
            var view = row is ViewCell cell ? cell.View : row as View;
            var inRow = view == null ? new List<Element>() : new[] { (Element)view }.Concat(ScreenDescendants(view)).ToList();
            View gesture;
            if (text != null)
            {
                var part = inRow.FirstOrDefault(e => Screen.ShownText(e) == text) ?? throw new ArgumentException($"row {index} of '{name}' does not show '{text}'");
                gesture = null;
                for (var e = part; e != null && e != list; e = e.Parent)
                    if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        gesture = v;
                        break;
                    }
            }
            else
            {
                gesture = inRow.OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            }
            if (gesture != null)
            {
                foreach (var tap in gesture.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(gesture);
                return;
            }
            if (listView != null)
            {
                listView.NotifyRowTapped(index, (Cell)row);
                return;
            }
            if (list is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                selectable.SelectedItem = item;
                return;
            }
            throw new ArgumentException($"row {index} of '{name}' does not react to a tap");
        }

        static IEnumerable<Element> ScreenDescendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var below in ScreenDescendants(child))
                    yield return below;
            }
        }

        /// <summary>
        /// Android's back button as the app's activity handles it: the topmost modal page, else the
        /// main page (the Shell), is asked; a modal page that does not take it is closed.
        /// </summary>
        void Back()
        {
            var main = Application.Current.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    Follow(main.Navigation.PopModalAsync(), "back");
                return;
            }
            if (!main.SendBackButtonPressed())
            {
                // The activity goes to the background (Android 12 and later keep it): the app sleeps.
                Console.WriteLine("[phone] back: the app goes to the background");
                Application.Current.SendSleep();
            }
        }

        /// <summary>Submits the form of the web page on screen with the given field=value pairs.</summary>
        void WebSubmit(string rest)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                if (equals < 0)
                    throw new ArgumentException("web takes field=value pairs");
                values[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            var browser = Screen.Shown().Select(s => s.Element).OfType<WebView>().Select(Web.Find).FirstOrDefault(b => b?.Html != null)
                ?? throw new ArgumentException("no web page on screen");
            Follow(browser.Submit(values), "web");
        }

        string Take()
        {
            lock (output)
            {
                var text = output.ToString();
                output.Clear();
                return text;
            }
        }

        /// <summary>Writes to the real standard output (Console.Out is captured for Run).</summary>
        public void WriteOut(string text)
        {
            realOut.Write(text);
            realOut.Flush();
        }

        /// <summary>The app is gone (quit, or it closed itself): its main thread stops.</summary>
        public void Close()
        {
            Quit = true;
            Loop.Stop();
        }

        public void Dispose()
        {
            Loop?.Stop();
            StopApp();
            if (realOut != null)
                Console.SetOut(realOut);
        }

        /// <summary>Standard output while the host runs: kept for the next Run's text.</summary>
        class CaptureWriter : TextWriter
        {
            readonly HostApp host;

            public CaptureWriter(HostApp host)
            {
                this.host = host;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (host.output)
                    host.output.Append(value);
            }

            public override void Write(string value)
            {
                lock (host.output)
                    host.output.Append(value);
            }
        }
    }
}
