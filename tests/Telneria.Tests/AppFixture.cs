using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Bluetooth;
using Plugin.BLE;
using Rg.Plugins.Popup.Services;
using Telneria.Droid;
using Telneria.Pages;
using Telneria.Pages.Discovery;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget.OperationsWidget;
using Telneria.Pages.Main;
using Telneria.Server;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Telneria.Tests.AppCollectionLast", "Telneria.Tests")]

namespace Telneria.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// The app's tests run last: each app started stays in this process with its pages, which go
    /// on reacting to a board's link (an equipment's live data reconnects to its board), where on
    /// a phone their process would have ended.
    /// </summary>
    public class AppCollectionLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName == "App");
    }

    /// <summary>
    /// The back-end stand-in on the port env.json names, and the phone's main thread; each test
    /// starts the app through MainActivity as Android does.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        private readonly string _data = Path.Combine(Path.GetTempPath(), "telneria-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>The back-end stand-in; a test may change its data through Server.Store.</summary>
        public ServerHandle Server { get; private set; }

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("ESSENTIALS_DATA_DIR", Path.Combine(_data, "essentials"));
            Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_DIR", Path.Combine(_data, "settings"));
            Environment.SetEnvironmentVariable("TELNERIA_ANDROID_DATA", Path.Combine(_data, "android"));
            Server = await ServerHost.StartAsync(5217);
            if (!AndroidHost.IsRunning)
                AndroidHost.Start();
        }

        public async Task DisposeAsync()
        {
            await EndTheApp();
            await Server.DisposeAsync();
        }

        /// <summary>
        /// As when the app's process ends: its pages go (their polls and the radar stop, as they do
        /// when a page disappears), no popup is left and no board stays linked (the equipment's
        /// operations keep the link when its page closes).
        /// </summary>
        private static async Task EndTheApp()
        {
            if (Screen.Application != null)
                await OnMain(() => Screen.Application.MainPage = new ContentPage());
            await AndroidHost.InvokeAsync(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                    await PopupNavigation.Instance.PopAllAsync();
                return true;
            });
            // The app's firmware updates run on a board's link and outlive its pages; one whose step
            // failed runs again 2 s later.
            if (Sent() != _sentAtEnd || BleManager.Instance.ConnectedDevice != null)
                await Quiet();
            await Unlinked();
            _sentAtEnd = Sent();
        }

        private static int _sentAtEnd;

        /// <summary>The messages the boards have been sent.</summary>
        private static int Sent() => CrossBluetoothLE.Simulated.Peripherals.Sum(p => p.Board.Received.Count);

        /// <summary>
        /// Once no board has been sent anything for 3 s: no exchange holds a board, the firmware
        /// checks the app started on a link have ended (a failed step runs again 2 s later), and the live
        /// tab's next read of its board is 7 s away.
        /// </summary>
        public static async Task Quiet()
        {
            var (sent, since) = (Sent(), DateTime.UtcNow);
            while (DateTime.UtcNow - since < TimeSpan.FromSeconds(3))
            {
                await Task.Delay(100);
                var now = Sent();
                if (now != sent)
                    (sent, since) = (now, DateTime.UtcNow);
            }
        }

        /// <summary>No board left linked: the link is ended on the main thread, where the app ends it too.</summary>
        public static Task Unlinked() => AndroidHost.InvokeAsync(async () =>
        {
            if (BleManager.Instance.ConnectedDevice is { } linked)
                await linked.Disconnect();
            return true;
        });

        /// <summary>
        /// The back-end stopped while the test runs, then started again with its data, and with the
        /// tokens it had handed out unless they are lost (a restart forgets them).
        /// </summary>
        public async Task Offline(Func<Task> test, bool tokensLost = false)
        {
            await Server.DisposeAsync();
            try
            {
                await test();
            }
            finally
            {
                Server = await ServerHost.StartAsync(5217, Server.Store, tokensLost ? null : Server.Tokens);
            }
        }

        /// <summary>A fresh start of the app, with what the phone kept from earlier runs.</summary>
        public async Task<MainActivity> Start(Intent intent = null)
        {
            await EndTheApp();
            await AndroidHost.InvokeAsync(() =>
                new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate());
            return await AndroidHost.LaunchAsync<MainActivity>(intent);
        }

        /// <summary>Forgets the login and preferences the phone kept, as a new install would.</summary>
        public void ClearPhone()
        {
            foreach (var name in new[] { "secure_storage.json", "preferences.json" })
            {
                var file = Path.Combine(_data, "essentials", name);
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// How long a wait for the app lasts before it fails: well above the app's own time-outs (a
        /// server's answer may take 60 s), so that a slower machine only makes the run longer.
        /// </summary>
        public static readonly TimeSpan Limit = TimeSpan.FromMinutes(3);

        public static Task<T> Shown<T>() where T : Page => Screen.WaitForPageAsync<T>(Limit);

        /// <summary>A new install started: its login page's form.</summary>
        public async Task<UserViewModel> LoginPage()
        {
            await EndTheApp();
            ClearPhone();
            await Start();
            return (UserViewModel)(await Shown<LoginPage>()).BindingContext;
        }

        /// <summary>Types the credentials and taps Log in.</summary>
        public static Task TypeCredentials(UserViewModel login, string username, string password) => OnMain(() =>
        {
            login.Username = username;
            login.Password = password;
            login.LoginCommand.Execute(null);
        });

        /// <summary>The main menu is up once the page it opens first is shown in it.</summary>
        public static async Task<FlyoutMenuPage> InTheMenu()
        {
            try
            {
                await Screen.WaitForPageAsync(p => App.FlyoutMenuPage?.Detail is NavigationPage detail && detail.CurrentPage == p,
                    Limit, "the main menu's first page");
            }
            catch (TimeoutException e) when (Screen.CurrentPage?.BindingContext is UserViewModel form)
            {
                throw new TimeoutException($"{e.Message} (it says: {form.Info}; can submit: {form.CanSubmit}; last lines: "
                    + string.Join(" | ", Screen.Lines.TakeLast(6)) + "; errors: " + string.Join(" | ", AndroidHost.UnhandledExceptions.TakeLast(2)) + ")", e);
            }
            return App.FlyoutMenuPage;
        }

        /// <summary>Logs in and taps the board found nearby on the radar (the menu's first page).</summary>
        public async Task<EquipmentTabbedPage> Open(uint board = 123456)
        {
            await TypeCredentials(await LoginPage(), "demo.user", "Demo#2026");
            await InTheMenu();
            return await TapOnTheRadar(board);
        }

        /// <summary>Taps the board found nearby on the radar: its equipment's page, once loaded.</summary>
        public static async Task<EquipmentTabbedPage> TapOnTheRadar(uint board)
        {
            // A link the last run was still making has ended with it.
            await Unlinked();
            var radar = (DiscoveryPageViewModel)(await Shown<DiscoveryPage>()).BindingContext;
            DiscoveryPageViewModel.TelemetryDeviceAndTelemetryDeviceInstallation found = null;
            await Until(() => (found = radar.TelemetryDeviceAndTelemetryDeviceInstallationList.FirstOrDefault(d => d.TelemetryDeviceField.Core.idDevice == board)) != null);
            await OnMain(() => radar.OnDeviceTapped(found));
            var page = await Shown<EquipmentTabbedPage>();
            await Until(() => page._viewModel.EquipmentLoaded);
            return page;
        }

        /// <summary>
        /// Back on the equipment's page from another page, once it has loaded again. A page left while
        /// that load runs outlives its app: on leaving it keeps the link an operation kept (KeepConnection,
        /// which only that load lets go of), or it lets go first and the load links the board again. Either
        /// way nothing ends that link, and its live view reads the board and starts a firmware update each
        /// time a later test links the board.
        /// </summary>
        public static async Task BackOnThePage(EquipmentTabbedPage page)
        {
            await Shown<EquipmentTabbedPage>();
            await Until(() => page._viewModel.IsSuccess);
        }

        /// <summary>Taps an option of the equipment's operations menu (tools tab).</summary>
        public static Task Choose(EquipmentTabbedPage page, string option) =>
            OnMain(() => Find<SingleOperationWidget>(page.FindByName<EquipmentToolsTab>("ToolsPage")).First(o => o.Option == option).Select());

        /// <summary>The views under element, itself first, read on the main thread as the app builds them.</summary>
        public static List<Element> All(Element element) => Look(() => Under(element).ToList());

        private static IEnumerable<Element> Under(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Under));

        public static List<T> Find<T>(Element element) => All(element).OfType<T>().ToList();

        public static List<string> Texts(Element element) => Look(() => Find<Label>(element).Select(l => l.Text).ToList());

        /// <summary>The images named that the Android start does not ship in its Resources/drawable.</summary>
        public static List<string> Unshipped(IEnumerable<ImageSource> images)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "Telneria.sln")))
                root = root.Parent;
            return images.OfType<FileImageSource>().Select(i => i.File)
                .Where(f => !string.IsNullOrEmpty(f) && !File.Exists(Path.Combine(root.FullName, "003_TelneriaDroid", "Resources", "drawable", Path.ChangeExtension(f, ".png")))).ToList();
        }

        /// <summary>The images the views under element show that the Android start does not ship.</summary>
        public static List<string> Unshipped(Element element) => Unshipped(Look(() => Under(element).SelectMany(e => new[]
            { (e as Image)?.Source, (e as ImageButton)?.Source, (e as Button)?.ImageSource, (e as Page)?.BackgroundImageSource }).ToList()));

        /// <summary>What the screen shows, read as a user's eye does: on the main thread, between the app's own steps.</summary>
        public static T Look<T>(Func<T> read) =>
            AndroidHost.IsMainThread ? read() : AndroidHost.InvokeAsync(read).GetAwaiter().GetResult();

        /// <summary>The widget of type T once its tab has built it.</summary>
        public static async Task<T> Widget<T>(Element tab) where T : Element
        {
            T widget = null;
            await Until(() => (widget = Find<T>(tab).FirstOrDefault()) != null);
            return widget;
        }

        public static async Task<T> Popup<T>() where T : Page
        {
            T popup = null;
            await Until(() => (popup = PopupNavigation.Instance.PopupStack.LastOrDefault() as T) != null);
            return popup;
        }

        /// <summary>The user taps an alarm's notice while the app runs: MainActivity gets its intent.</summary>
        public static Task TapAlarmNotice(string alarm, string equipment, string location) =>
            AndroidHost.DeliverNewIntentAsync((Activity)Screen.Activity, AlarmNotice(alarm, equipment, location));

        /// <summary>The intent of demo.user's notice of an alarm.</summary>
        public static Intent AlarmNotice(string alarm, string equipment, string location)
        {
            var intent = new Intent(Intent.ActionMain);
            intent.PutExtra("AlarmGuid", alarm);
            intent.PutExtra("Username", "demo.user");
            intent.PutExtra("LocationGuid", location);
            intent.PutExtra("EquipmentGuid", equipment);
            return intent;
        }

        /// <summary>Runs test, then puts the server's collections back as they were.</summary>
        public async Task Keeping(string[] collections, Func<Task> test)
        {
            var saved = collections.ToDictionary(c => c, c => Server.Store.All(c));
            try
            {
                await test();
            }
            finally
            {
                foreach (var (collection, records) in saved)
                {
                    Server.Store.RemoveWhere(collection, _ => true);
                    records.ForEach(r => Server.Store.Replace(collection, _ => false, r));
                }
            }
        }

        /// <summary>A tap on the element whose Tapped/Clicked handler is this one (after the app's double-tap guard).</summary>
        public static async Task Tap(object owner, string handler, EventArgs args = null)
        {
            await Task.Delay(600);
            await OnMain(() => owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic,
                    new[] { typeof(object), args?.GetType() ?? typeof(EventArgs) })!
                .Invoke(owner, new object[] { null, args ?? EventArgs.Empty }));
        }

        /// <summary>A tap on a row of the page's list as soon as it is listed (after the app's double-tap guard).</summary>
        public static async Task TapRow(Page page, string list, Func<object, bool> row)
        {
            var view = page.FindByName<ListView>(list);
            await Task.Delay(600);
            await Until(() =>
            {
                var shown = view.ItemsSource?.Cast<object>().FirstOrDefault(row);
                if (shown != null)
                    view.SelectedItem = shown;
                return shown != null;
            });
        }

        /// <summary>Waits for the condition, read on the main thread, for up to Limit; then asserts it.</summary>
        public static async Task Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Limit;
            bool met;
            while (!(met = await AndroidHost.InvokeAsync(condition)) && DateTime.UtcNow < end)
                await Task.Delay(50);
            Assert.True(met);
        }

        /// <summary>Runs on the main thread, as a tap does.</summary>
        public static Task OnMain(Action action) => AndroidHost.InvokeAsync(action);
    }
}
