// Stand-in for the phone platform (Android with Xamarin's renderers), which cannot run here:
// Forms' platform services, one main thread, showing pages, alerts, touches passed in, and
// what the platform app registers for the app. The program and the tests both use it.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrameBex.OBDELIA_Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace BrameBex.Host
{
    /// <summary>One alert the app raised; Answer is null until it is answered.</summary>
    public class Alert
    {
        internal AlertArguments Args;
        public string Title => Args.Title;
        public string Message => Args.Message;
        public string Accept => Args.Accept;
        public string Cancel => Args.Cancel;
        public bool? Answer { get; internal set; }
        public override string ToString() => $"{Title}: {Message}";
    }

    public static class Platform
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread mainThread;
        static bool busy, ticking;
        static int operations, timers, pendingAlerts, requests;
        static DateTime lastChange;
        static HttpWatch httpWatch;
        static List<Page> shown = new List<Page>();
        static CultureInfo machineCulture;

        public static readonly List<Alert> Alerts = new List<Alert>();
        /// <summary>Answers given in turn to two-button alerts as they are raised (true = accept).</summary>
        public static readonly Queue<bool> AlertAnswers = new Queue<bool>();
        public static event Action<Alert> AlertRaised;
        /// <summary>The app's exceptions that reached the main thread's loop.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static readonly List<Uri> OpenedUris = new List<Uri>();
        public static bool ScannerOpen { get; private set; }
        public static Enumerations.ScanPurpose? ScannerPurpose { get; private set; }
        public static bool QuitRequested { get; private set; }
        public static TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static string BaseUrl => Environment.GetEnvironmentVariable("BRAMEBEX_BASE_URL") is { Length: > 0 } url ? url : "http://127.0.0.1:5080";

        /// <summary>Starts the main thread and sets up Forms and the app's platform services (once).</summary>
        public static void Init()
        {
            lock (gate)
            {
                if (mainThread != null) return;
                machineCulture = CultureInfo.CurrentUICulture;
                mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                httpWatch = new HttpWatch();
            }
            mainThread.Start();
            Invoke(() =>
            {
                Device.PlatformServices = new Services();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.info = new PhoneInfo();
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<ILocalize>(new Localize());
                DependencyService.RegisterSingleton<IBaseUrl>(new ServerAddress());
                DependencyService.RegisterSingleton<OpenScanItInterface>(new Scanner());
                DependencyService.RegisterSingleton<ISafeMargins>(new SafeMargins());
                var dozuki = Environment.GetEnvironmentVariable("BRAMEBEX_DOZUKI_URL");
                DozukiApiClient.BaseUrl = string.IsNullOrEmpty(dozuki) ? BaseUrl.TrimEnd('/') + "/dozuki/api/2.0" : dozuki;
                MessagingCenter.Subscribe<Page, AlertArguments>(gate, Page.AlertSignalName, OnAlert);
            });
        }

        /// <summary>Init, then a new App started as the phone starts it, then waits until idle.</summary>
        public static App StartApp()
        {
            Init();
            lock (gate) { Alerts.Clear(); AlertAnswers.Clear(); Errors.Clear(); pendingAlerts = 0; }
            (ScannerOpen, ScannerPurpose, QuitRequested) = (false, null, false);
            var app = Invoke(() =>
            {
                shown = new List<Page>();
                var a = new App();
                // As on the phone, a new MainPage starts a new navigation: the old modal pages go.
                a.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName != nameof(Application.MainPage)) return;
                    while (a.NavigationProxy.ModalStack.Count > 0) a.NavigationProxy.PopModalAsync(false);
                };
                a.SendStart();
                return a;
            });
            RunUntilIdle();
            return app;
        }

        // ---- the main thread ----

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0) Monitor.Wait(gate);
                    action = queue.Dequeue();
                    busy = true;
                }
                try { action(); } catch (Exception e) { Report(e); }
                try { Sync(); } catch (Exception e) { Report(e); }
                lock (gate) { busy = false; lastChange = DateTime.UtcNow; Monitor.PulseAll(gate); }
            }
        }

        static void Report(Exception e)
        {
            lock (gate) Errors.Add(e);
            Console.Error.WriteLine("! unhandled: " + e);
        }

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the action on the main thread and returns when it is done (not when idle).</summary>
        public static void Invoke(Action action)
        {
            if (IsMainThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default;
            Invoke(() => { result = func(); });
            return result;
        }

        static void Count(ref int counter, int change)
        {
            lock (gate) { counter += change; lastChange = DateTime.UtcNow; Monitor.PulseAll(gate); }
        }

        /// <summary>
        /// Waits until the main thread is idle: nothing queued or running, no timer or animation
        /// pending, and no async void method outstanding, except one that waits on the user: an
        /// alert's answer, or (no HTTP request in flight and nothing happening for 100 ms) a page
        /// of the app's own that completes a task when the user is done with it.
        /// Throws TimeoutException when that does not happen in time.
        /// </summary>
        public static void RunUntilIdle(TimeSpan? timeout = null)
        {
            if (IsMainThread) throw new InvalidOperationException("RunUntilIdle cannot wait on the main thread");
            var end = DateTime.UtcNow + (timeout ?? Timeout);
            var settle = TimeSpan.FromMilliseconds(100);
            lock (gate)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    bool quiet = queue.Count == 0 && !busy && timers == 0 && !ticking;
                    bool userWait = pendingAlerts > 0 || (requests <= 0 && now - lastChange >= settle);
                    if (quiet && (operations == 0 || userWait)) return;
                    var left = end - now;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"main thread not idle: {queue.Count} queued, {operations} async operations, {requests} requests, {timers} timers");
                    Monitor.Wait(gate, quiet && requests <= 0 ? settle : left);
                }
            }
        }

        /// <summary>Counts the HttpClient requests in flight.</summary>
        class HttpWatch : EventListener
        {
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
            }
            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart") Count(ref requests, 1);
                else if (e.EventName == "RequestStop") Count(ref requests, -1);
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Platform.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override void OperationStarted() => Count(ref operations, 1);
            public override void OperationCompleted() => Count(ref operations, -1);
            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Count(ref timers, 1);
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
                    else { timer.Dispose(); Count(ref timers, -1); }
                }
            }), null, interval, System.Threading.Timeout.InfiniteTimeSpan);
        }

        class HostTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer()
            {
                ticking = true;
                timer = new Timer(_ => Post(() => SendSignals()), null, 16, 16);
            }
            protected override void DisableTimer()
            {
                timer?.Dispose();
                ticking = false;
            }
        }

        // ---- showing pages, as the renderers do ----

        /// <summary>The pages on screen, outermost first: top modal or MainPage, then current tab or page. Main thread.</summary>
        public static List<Page> ShownPages()
        {
            var list = new List<Page>();
            var app = Application.Current;
            if (app?.MainPage == null) return list;
            var modals = app.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                list.Add(page);
            return list;
        }

        /// <summary>The innermost shown page (from any thread).</summary>
        public static Page ShownPage => Invoke(() => ShownPages().LastOrDefault());

        /// <summary>After each piece of work: pages that left the screen disappear, shown ones appear.</summary>
        static void Sync()
        {
            for (int round = 0; round < 5; round++)
            {
                var now = ShownPages();
                foreach (var page in now) page.IsPlatformEnabled = true;
                for (int i = shown.Count - 1; i >= 0; i--)
                    if (!now.Contains(shown[i])) shown[i].SendDisappearing();
                shown = now;
                foreach (var page in now) page.SendAppearing();
                if (ShownPages().SequenceEqual(now)) return;
            }
        }

        // ---- alerts ----

        static void OnAlert(Page sender, AlertArguments args)
        {
            var alert = new Alert { Args = args };
            bool? answer = null;
            lock (gate)
            {
                Alerts.Add(alert);
                pendingAlerts++;
                if (args.Accept == null) answer = false;
                else if (AlertAnswers.Count > 0) answer = AlertAnswers.Dequeue();
            }
            AlertRaised?.Invoke(alert);
            if (answer != null) Answer(alert, answer.Value);
        }

        static void Answer(Alert alert, bool accept) => Post(() =>
        {
            if (alert.Answer != null) return;
            alert.Answer = accept;
            Count(ref pendingAlerts, -1);
            alert.Args.SetResult(accept);
        });

        /// <summary>The oldest alert that waits for an answer, or null.</summary>
        public static Alert PendingAlert { get { lock (gate) return Alerts.FirstOrDefault(a => a.Answer == null); } }

        /// <summary>Answers the pending alert (true = its accept button) and waits until idle.</summary>
        public static void AnswerAlert(bool accept)
        {
            var alert = PendingAlert ?? throw new InvalidOperationException("no alert is waiting");
            Answer(alert, accept);
            RunUntilIdle();
        }

        // ---- input: each runs on the main thread as a renderer would, then waits until idle ----

        static bool Act(Func<bool> action)
        {
            var done = Invoke(action);
            RunUntilIdle();
            return done;
        }

        static void Set(Element element, BindableProperty property, object value) =>
            ((IElementController)element).SetValueFromRenderer(property, value);

        static void Focus(VisualElement element, bool focused) =>
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>
        /// Taps a Button, ToolbarItem, Switch, a cell of a ListView (row tap) or TableView (the
        /// model's row selection), or a view with a TapGestureRecognizer (on it or an ancestor).
        /// Returns false when nothing there takes a tap.
        /// </summary>
        public static bool Tap(Element element) => Act(() =>
        {
            switch (element)
            {
                case Button button: button.SendClicked(); return true;
                case MenuItem item: ((IMenuItemController)item).Activate(); return true;
                case Switch toggle: Set(toggle, Switch.IsToggledProperty, !toggle.IsToggled); return true;
                case Cell cell when cell.Parent is ListView list:
                    list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                    return true;
                case Cell cell when cell.Parent is TableView table:
                    for (int s = 0; s < table.Root.Count; s++)
                    {
                        int row = table.Root[s].IndexOf(cell);
                        if (row >= 0) { ((ITableViewController)table).Model.RowSelected(s, row); return true; }
                    }
                    return false;
            }
            var target = TapTarget(element);
            if (target == null) return false;
            foreach (var tap in target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(target);
            return true;
        });

        /// <summary>The view itself or its nearest ancestor with a TapGestureRecognizer, or null.</summary>
        internal static View TapTarget(Element element)
        {
            for (var view = element as View; view != null; view = view.Parent as View)
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return view;
            return null;
        }

        /// <summary>Types text into an Entry, EntryCell or SearchBar and completes it.</summary>
        public static bool Type(Element element, string text) => Act(() =>
        {
            switch (element)
            {
                case SearchBar search:
                    Set(search, SearchBar.TextProperty, text);
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return true;
                case Entry entry:
                    Focus(entry, true);
                    Set(entry, Entry.TextProperty, text);
                    Focus(entry, false);
                    ((IEntryController)entry).SendCompleted();
                    return true;
                case EntryCell cell:
                    Set(cell, EntryCell.TextProperty, text);
                    ((IEntryCellController)cell).SendCompleted();
                    return true;
            }
            return false;
        });

        /// <summary>Picks item index (0-based) of a picker: focus, selection, unfocus.</summary>
        public static bool Pick(Picker picker, int index) => Act(() =>
        {
            if (index < 0 || index >= picker.Items.Count) return false;
            Focus(picker, true);
            Set(picker, Picker.SelectedIndexProperty, index);
            Focus(picker, false);
            return true;
        });

        /// <summary>Selects tab index (0-based) of the shown TabbedPage.</summary>
        public static bool SelectTab(int index) => Act(() =>
        {
            var tabs = ShownPages().OfType<TabbedPage>().FirstOrDefault();
            if (tabs == null || index < 0 || index >= tabs.Children.Count) return false;
            tabs.CurrentPage = tabs.Children[index];
            return true;
        });

        /// <summary>The back button: closes the scanner, else asks the shown pages, else pops a modal.</summary>
        public static bool Back() => Act(() =>
        {
            if (ScannerOpen) { (ScannerOpen, ScannerPurpose) = (false, null); return true; }
            var app = Application.Current;
            var pages = ShownPages();
            if (pages.Count == 0) return false;
            if (pages[0].SendBackButtonPressed()) return true;
            if (app.NavigationProxy.ModalStack.Count == 0) return false;
            app.NavigationProxy.PopModalAsync();
            return true;
        });

        /// <summary>Pull to refresh on the first pull-to-refresh list shown.</summary>
        public static bool Refresh() => Act(() =>
        {
            var list = FindAll<ListView>(ShownPages().LastOrDefault()).FirstOrDefault(l => l.IsPullToRefreshEnabled && l.IsVisible);
            if (list == null) return false;
            ((IListViewController)list).SendRefreshing();
            return true;
        });

        /// <summary>Hands a code to the open scanner, or to a scanning ZXingScannerView on the shown page.</summary>
        public static bool Scan(string code) => Act(() =>
        {
            if (ScannerOpen)
            {
                var purpose = ScannerPurpose;
                (ScannerOpen, ScannerPurpose) = (false, null);
                if (purpose != null) App.Current.ReceiveScanResult(purpose.Value, code);
                return true;
            }
            var view = FindAll<ZXingScannerView>(ShownPages().LastOrDefault()).FirstOrDefault(v => v.IsScanning);
            if (view == null) return false;
            view.RaiseScanResult(new ZXing.Result(code, null, null, ZXing.BarcodeFormat.QR_CODE));
            return true;
        });

        /// <summary>Elements of type T under root (logical children, depth first). Main thread.</summary>
        public static List<T> FindAll<T>(Element root) where T : Element
        {
            var found = new List<T>();
            if (root == null) return found;
            if (root is T t) found.Add(t);
            foreach (var child in ((IElementController)root).LogicalChildren)
                found.AddRange(FindAll<T>(child));
            return found;
        }

        internal static void OpenUri(Uri uri)
        {
            lock (gate) OpenedUris.Add(uri);
            Console.WriteLine("(opens in the browser: " + uri + ")");
        }

        internal static void Quit() => QuitRequested = true;

        // ---- what Forms asks of a platform ----

        class Services : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();
            public bool IsInvokeRequired => !IsMainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public Ticker CreateTicker() => new HostTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => GetHash(input);
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size switch { NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14 };
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken token) => http.GetStreamAsync(uri, token);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => OpenUri(uri);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Platform.StartTimer(interval, callback);
            public void QuitApplication() => Quit();
            public SizeRequest GetNativeSize(VisualElement view, double width, double height) => new SizeRequest(new Size(0, 0));
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider { public IResourceDictionary GetSystemResources() => new ResourceDictionary(); }

        // ---- what the platform app registers for the app ----

        class Localize : ILocalize
        {
            public string GetCurrent() => machineCulture.Name;
            public CultureInfo GetCurrentCultureInfo() => machineCulture;
            public void SetLocale() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = machineCulture;
            public bool IsInternetConnectivity() => NetworkInterface.GetIsNetworkAvailable();
        }

        class ServerAddress : IBaseUrl { public string Get() => BaseUrl; }

        class SafeMargins : ISafeMargins { public Tuple<float, float, float, float> GetSafeAreaMargins() => Tuple.Create(0f, 0f, 0f, 0f); }

        /// <summary>The phone's scanner: open until `scan CODE` (Scan) or back; a code goes to the App.</summary>
        class Scanner : OpenScanItInterface
        {
            public void OpenScanner(Enumerations.CameraScanType scanType, Enumerations.ScanPurpose scanPurpose) =>
                (ScannerOpen, ScannerPurpose) = (true, scanPurpose);
            public void OpenScannerScanItAnonymous(Enumerations.CameraScanType scanType) => (ScannerOpen, ScannerPurpose) = (true, null);
            public void CloseApplication() => Quit();
        }
    }
}
