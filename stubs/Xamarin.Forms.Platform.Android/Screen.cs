// Stand-in for what Xamarin.Forms.Platform.Android does on a phone's screen (that assembly needs the
// Android workload, which is not here): it shows the Application's pages, sends Appearing/Disappearing as
// pages come and go, keeps the modal stack, answers DisplayAlert/ActionSheet/Prompt and prints one line per
// page shown and per dialog. Everything runs on AndroidHost's main loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The phone's screen (the stand-in's own API, for launchers and tests).</summary>
    public static class Screen
    {
        static readonly object Gate = new object();
        static readonly List<string> PrintedLines = new List<string>();
        static readonly ScreenNavigation Navigation = new ScreenNavigation();
        static readonly HashSet<Page> Watched = new HashSet<Page>();
        static readonly object DialogSubscriber = new object();
        static List<Page> _appeared = new List<Page>();
        static TaskCompletionSource<bool> _pendingUpdate;
        static TextWriter _console;
        static XApplication _application;
        static Page _currentPage;

        /// <summary>The phone's content area in dp.</summary>
        public static Rectangle Bounds { get; set; } = new Rectangle(0, 0, 360, 640);

        /// <summary>The page the user looks at: the leaf of the top modal or MainPage (the flyout when it is presented).</summary>
        public static Page CurrentPage { get { lock (Gate) return _currentPage; } }
        /// <summary>Every page that has appeared and not disappeared, outermost first.</summary>
        public static IReadOnlyList<Page> VisiblePages { get { lock (Gate) return _appeared.ToList(); } }
        public static IReadOnlyList<Page> ModalStack => Navigation.ModalStack;
        public static XApplication Application { get { lock (Gate) return _application; } }
        public static FormsAppCompatActivity Activity { get; internal set; }

        /// <summary>Every "[screen] ..." line printed so far (this host's and any other stand-in's on the console).</summary>
        public static IReadOnlyList<string> Lines { get { lock (PrintedLines) return PrintedLines.ToList(); } }
        public static event Action<string> LinePrinted;
        /// <summary>Raised on the main loop each time another page becomes CurrentPage.</summary>
        public static event Action<Page> PageShown;

        /// <summary>Answers for the next dialogs, in order; empty means accept. An alert takes a bool (accept or
        /// cancel) or a button text; an action sheet a button text (false: cancel); a prompt the text to enter
        /// (null: cancel).</summary>
        public static ConcurrentQueue<object> NextAnswers { get; } = new ConcurrentQueue<object>();

        /// <summary>Prints a screen line to the console and records it.</summary>
        public static void Print(string line)
        {
            Record(line);
            // Under Console.Out (the tee once installed), the lock a Console.WriteLine through the tee holds while
            // it writes to the console's own writer, and the one the console stream takes again.
            var output = Console.Out;
            lock (output) (_console ?? output).WriteLine(line);
        }

        static void Record(string line)
        {
            lock (PrintedLines) PrintedLines.Add(line);
            try { LinePrinted?.Invoke(line); } catch (Exception e) { AndroidHostReport(e); }
        }

        /// <summary>Completes with the first page of type T shown (now, if it is CurrentPage already).</summary>
        public static async Task<T> WaitForPageAsync<T>(TimeSpan? timeout = null) where T : Page
            => (T)await WaitForPageAsync(p => p is T, timeout, typeof(T).FullName);

        public static Task<Page> WaitForPageAsync(Func<Page, bool> match, TimeSpan? timeout = null, string what = null)
        {
            var tcs = new TaskCompletionSource<Page>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Handler(Page page) { if (page != null && match(page)) tcs.TrySetResult(page); }
            lock (Gate)
            {
                if (_currentPage != null && match(_currentPage)) return Task.FromResult(_currentPage);
                PageShown += Handler;
            }
            return WithTimeout(tcs, timeout, () => PageShown -= Handler, () => $"no page {what ?? "matching"} was shown; the screen shows {Describe(CurrentPage)}");
        }

        /// <summary>Completes with the first screen line printed from now on that matches.</summary>
        public static Task<string> WaitForLineAsync(Func<string, bool> match, TimeSpan? timeout = null)
        {
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Handler(string line) { if (match(line)) tcs.TrySetResult(line); }
            LinePrinted += Handler;
            return WithTimeout(tcs, timeout, () => LinePrinted -= Handler, () => "no matching screen line was printed");
        }

        static async Task<T> WithTimeout<T>(TaskCompletionSource<T> tcs, TimeSpan? timeout, Action cleanup, Func<string> message)
        {
            try
            {
                var done = await Task.WhenAny(tcs.Task, Task.Delay(timeout ?? TimeSpan.FromSeconds(30)));
                if (done != tcs.Task) throw new TimeoutException(message());
                return await tcs.Task;
            }
            finally { cleanup(); }
        }

        /// <summary>Completes after the screen has caught up with every navigation requested so far.</summary>
        public static Task UpdatedAsync() => RequestUpdate();

        /// <summary>The hardware back button, as Android delivers it to the activity.</summary>
        public static async Task PressBackAsync()
        {
            var activity = Activity ?? throw new InvalidOperationException("No FormsAppCompatActivity has loaded an application.");
            await AndroidHost.InvokeAsync(activity.PerformBackPressed);
            await RequestUpdate();
        }

        static string Describe(Page page) => page == null ? "nothing" : $"{page.GetType().FullName} \"{page.Title}\"";

        // ---- showing the application -------------------------------------------------------------

        internal static void Show(XApplication application)
        {
            lock (Gate)
            {
                if (_application != null) _application.PropertyChanged -= OnApplicationPropertyChanged;
                _application = application;
            }
            Navigation.Clear();
            application.NavigationProxy.Inner = Navigation;
            application.PropertyChanged += OnApplicationPropertyChanged;
        }

        internal static XApplication ShownApplication => Application;

        static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(XApplication.MainPage)) return;
            Navigation.Clear(); // a new MainPage replaces everything on the screen, modal pages too
            RequestUpdate();
        }

        internal static Task<bool> RequestUpdate()
        {
            lock (Gate)
            {
                if (_pendingUpdate != null) return _pendingUpdate.Task;
                _pendingUpdate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var task = _pendingUpdate.Task;
                AndroidHost.Post(Update);
                return task;
            }
        }

        static void Update()
        {
            TaskCompletionSource<bool> pending;
            lock (Gate) { pending = _pendingUpdate; _pendingUpdate = null; }
            try { Apply(); }
            catch (Exception e) { AndroidHostReport(e); }
            finally { pending?.TrySetResult(true); }
        }

        static void Apply()
        {
            var application = Application;
            if (application == null) return;
            var root = Navigation.Top ?? application.MainPage;

            var shown = new List<Page>();
            var leaf = Collect(root, shown);
            WatchReachable(application);

            List<Page> old;
            lock (Gate) { old = _appeared; _appeared = shown; }
            for (int i = old.Count - 1; i >= 0; i--)
                if (!shown.Contains(old[i])) Send(old[i].SendDisappearing);
            foreach (var page in shown) LayOut(page);
            foreach (var page in shown)
                if (!old.Contains(page)) Send(page.SendAppearing);

            bool changed;
            lock (Gate) { changed = !ReferenceEquals(leaf, _currentPage); _currentPage = leaf; }
            if (changed && leaf != null)
            {
                Print($"[screen] page: {leaf.GetType().FullName} \"{leaf.Title}\"");
                PageShown?.Invoke(leaf);
            }
        }

        // An exception in a page's OnAppearing/OnDisappearing is reported and the screen goes on.
        static void Send(Action send)
        {
            try { send(); }
            catch (Exception e) { AndroidHostReport(e); }
        }

        /// <summary>Adds the pages that are on screen under page, outermost first; returns the one the user looks at.</summary>
        static Page Collect(Page page, List<Page> shown)
        {
            if (page == null) return null;
            shown.Add(page);
            switch (page)
            {
                case FlyoutPage flyoutPage:
                {
                    var menu = Collect(flyoutPage.Flyout, shown);
                    var detail = Collect(flyoutPage.Detail, shown);
                    return (flyoutPage.IsPresented ? menu : detail) ?? detail ?? menu ?? page;
                }
                case IPageContainer<Page> container: // NavigationPage, TabbedPage, CarouselPage
                    return Collect(container.CurrentPage, shown) ?? page;
                default:
                    return page;
            }
        }

        static void LayOut(Page page)
        {
            try
            {
                if (page is FlyoutPage flyoutPage)
                {
                    var controller = (IFlyoutPageController)flyoutPage;
                    controller.FlyoutBounds = new Rectangle(0, 0, Bounds.Width * 0.8, Bounds.Height);
                    controller.DetailBounds = Bounds;
                }
                if (page.Bounds != Bounds) page.Layout(Bounds);
            }
            catch (Exception e)
            {
                AndroidHostReport(new InvalidOperationException($"Layout of {page.GetType().FullName} failed: {e.Message}", e));
            }
        }

        /// <summary>Keeps track of every page the application holds, so that any navigation in it updates the screen.</summary>
        static void WatchReachable(XApplication application)
        {
            var reachable = new HashSet<Page>();
            void Walk(Page page)
            {
                if (page == null || !reachable.Add(page)) return;
                page.IsPlatformEnabled = true; // as a renderer would: pages may now show dialogs
                switch (page)
                {
                    case FlyoutPage f: Walk(f.Flyout); Walk(f.Detail); break;
                    case NavigationPage n: foreach (var p in ((INavigationPageController)n).Pages.ToList()) Walk(p); break;
                    case IPageContainer<Page> c: foreach (var p in page.LogicalChildren.OfType<Page>().ToList()) Walk(p); Walk(c.CurrentPage); break;
                }
            }
            Walk(application.MainPage);
            foreach (var modal in Navigation.ModalStack) Walk(modal);

            foreach (var page in Watched.Where(p => !reachable.Contains(p)).ToList()) { Unwatch(page); Watched.Remove(page); }
            foreach (var page in reachable.Where(p => !Watched.Contains(p)).ToList()) { Watch(page); Watched.Add(page); }
        }

        static void Watch(Page page)
        {
            EnablePlatform(page);
            page.DescendantAdded += OnDescendantAdded;
            if (!(page is FlyoutPage || page is IPageContainer<Page>)) return;
            page.PropertyChanged += OnContainerPropertyChanged;
            if (page is FlyoutPage flyoutPage) flyoutPage.BackButtonPressed += OnFlyoutBackButtonPressed;
            if (page is INavigationPageController nav)
            {
                nav.PushRequested += OnPushRequested;
                nav.PopRequested += OnNavigationRequested;
                nav.PopToRootRequested += OnNavigationRequested;
                nav.InsertPageBeforeRequested += OnNavigationRequested;
                nav.RemovePageRequested += OnNavigationRequested;
            }
        }

        static void Unwatch(Page page)
        {
            page.DescendantAdded -= OnDescendantAdded;
            page.PropertyChanged -= OnContainerPropertyChanged;
            if (page is FlyoutPage flyoutPage) flyoutPage.BackButtonPressed -= OnFlyoutBackButtonPressed;
            if (page is INavigationPageController nav)
            {
                nav.PushRequested -= OnPushRequested;
                nav.PopRequested -= OnNavigationRequested;
                nav.PopToRootRequested -= OnNavigationRequested;
                nav.InsertPageBeforeRequested -= OnNavigationRequested;
                nav.RemovePageRequested -= OnNavigationRequested;
            }
        }

        // As if every view had a renderer: views measure themselves (GetNativeSize) and lay out.
        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) EnablePlatform(child);
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => EnablePlatform(e.Element);

        static void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPage": case "Detail": case "Flyout": case "IsPresented":
                    RequestUpdate();
                    break;
            }
        }

        // Back with the drawer open closes it, as Android's drawer does.
        static void OnFlyoutBackButtonPressed(object sender, BackButtonPressedEventArgs e)
        {
            if (e.Handled || !(sender is FlyoutPage flyoutPage) || !flyoutPage.IsPresented || !flyoutPage.CanChangeIsPresented) return;
            flyoutPage.IsPresented = false;
            e.Handled = true;
        }

        // A push has already changed CurrentPage: it completes once the screen shows the new page.
        // Other requests come before the NavigationPage changes: the CurrentPage change that follows updates the screen.
        static void OnPushRequested(object sender, NavigationRequestedEventArgs e) => e.Task = RequestUpdate();
        static void OnNavigationRequested(object sender, NavigationRequestedEventArgs e) => RequestUpdate();

        // ---- modal stack ---------------------------------------------------------------------------

        /// <summary>The root navigation Android's platform gives the Application: modal pages only.</summary>
        sealed class ScreenNavigation : INavigation
        {
            readonly List<Page> _modal = new List<Page>();

            public Page Top { get { lock (_modal) return _modal.LastOrDefault(); } }
            public IReadOnlyList<Page> ModalStack { get { lock (_modal) return _modal.ToList(); } }
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public void Clear() { lock (_modal) _modal.Clear(); }

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated)
            {
                lock (_modal) _modal.Add(page);
                return RequestUpdate();
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public async Task<Page> PopModalAsync(bool animated)
            {
                Page page;
                lock (_modal)
                {
                    if (_modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
                    page = _modal[_modal.Count - 1];
                    _modal.RemoveAt(_modal.Count - 1);
                }
                await RequestUpdate();
                return page;
            }

            static InvalidOperationException NotGlobal(string what) => new InvalidOperationException($"{what} is not supported globally on Android, please use a NavigationPage.");
            public Task PushAsync(Page page) => throw NotGlobal("PushAsync");
            public Task PushAsync(Page page, bool animated) => throw NotGlobal("PushAsync");
            public Task<Page> PopAsync() => throw NotGlobal("PopAsync");
            public Task<Page> PopAsync(bool animated) => throw NotGlobal("PopAsync");
            public Task PopToRootAsync() => throw NotGlobal("PopToRootAsync");
            public Task PopToRootAsync(bool animated) => throw NotGlobal("PopToRootAsync");
            public void InsertPageBefore(Page page, Page before) => throw NotGlobal("InsertPageBefore");
            public void RemovePage(Page page) => throw NotGlobal("RemovePage");
        }

        // ---- dialogs -------------------------------------------------------------------------------

        internal static void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName, (page, args) => AndroidHost.Post(() => Answer(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(DialogSubscriber, Page.ActionSheetSignalName, (page, args) => AndroidHost.Post(() => Answer(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(DialogSubscriber, Page.PromptSignalName, (page, args) => AndroidHost.Post(() => Answer(args)));
        }

        static bool TakeAnswer(out object answer) => NextAnswers.TryDequeue(out answer);

        static void Answer(AlertArguments args)
        {
            // With one button (DisplayAlert(title, message, cancel)) the only answer is that button: false.
            bool result = args.Accept != null;
            if (TakeAnswer(out var answer))
                result = answer switch { bool b => b && args.Accept != null, string s => s == args.Accept, _ => result };
            var button = result ? args.Accept : args.Cancel;
            Print($"[screen] alert: \"{args.Title}\" \"{args.Message}\" -> {button ?? result.ToString().ToLowerInvariant()}");
            args.SetResult(result);
        }

        static void Answer(ActionSheetArguments args)
        {
            var chosen = args.Buttons?.FirstOrDefault(b => b != null) ?? args.Destruction ?? args.Cancel;
            if (TakeAnswer(out var answer))
                chosen = answer switch { string s => s, false => args.Cancel, _ => chosen };
            Print($"[screen] actionsheet: \"{args.Title}\" -> {chosen}");
            args.SetResult(chosen);
        }

        static void Answer(PromptArguments args)
        {
            var text = args.InitialValue ?? "";
            if (TakeAnswer(out var answer))
                text = answer switch { null => null, false => null, string s => s, _ => text };
            Print($"[screen] prompt: \"{args.Title}\" \"{args.Message}\" -> {(text == null ? args.Cancel ?? "cancel" : "\"" + text + "\"")}");
            args.SetResult(text);
        }

        // ---- console ---------------------------------------------------------------------------------

        /// <summary>Records the "[screen]" lines that other stand-ins write to the console.</summary>
        internal static void InstallConsoleTee()
        {
            if (_console != null) return;
            _console = Console.Out;
            Console.SetOut(new TeeWriter(_console));
        }

        sealed class TeeWriter : TextWriter
        {
            readonly TextWriter _inner;
            readonly StringBuilder _line = new StringBuilder();
            public TeeWriter(TextWriter inner) { _inner = inner; }
            public override Encoding Encoding => _inner.Encoding;

            public override void Write(char value)
            {
                string complete = null;
                lock (_inner)
                {
                    _inner.Write(value);
                    if (value == '\n')
                    {
                        complete = _line.ToString().TrimEnd('\r');
                        _line.Clear();
                    }
                    else _line.Append(value);
                }
                if (complete != null && complete.StartsWith("[screen]")) Record(complete);
            }

            public override void Write(string value) { if (value != null) foreach (var c in value) Write(c); }
            public override void WriteLine(string value) { Write(value); Write('\n'); }
            public override void Flush() => _inner.Flush();
        }

        static void AndroidHostReport(Exception e) => AndroidHost.Report(e);
    }
}
