/*
 * Drives the app end to end through the shared AppFixture: each test reaches the login page, types
 * credentials, waits for the flyout menu and then checks the screen log, the Authenticator
 * singleton, the menu's view model or the activity's orientation. The fixture, its fake server and
 * the Screen log are shared by every test in the "App" collection, which xUnit runs one after
 * another, so a test that changes server data puts it back before it ends.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telneria.Pages;
using Telneria.Pages.Locations;
using Telneria.Pages.Main;
using Telneria.Pages.Main.Flyout;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area C: the app starts from MainActivity, logs in, shows its menu, logs out.</summary>
    [Collection("App")]
    public class StartTests
    {
        /// <summary>
        /// Shared by the whole collection, so server changes made through it outlive a single test
        /// unless they are undone.
        /// </summary>
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        private Task<UserViewModel> LoginPage() => _app.LoginPage();

        /// <summary>
        /// Returns only once the menu is shown, so callers start from a logged-in state.
        /// </summary>
        private static async Task<FlyoutMenuPage> LogIn(UserViewModel login, string username, string password)
        {
            await AppFixture.TypeCredentials(login, username, password);
            return await AppFixture.InTheMenu();
        }

        // J87, J01
        [Fact]
        public async Task FirstStartShowsTheSplashThenTheLogin()
        {
            await LoginPage();

            // FindLastIndex takes the latest splash entry because the log keeps lines from earlier
            // starts; with pages [Splash, Login, Splash, Login] splash is 2 and the last login is
            // 3, so the order holds.
            var pages = Screen.Lines.Where(l => l.StartsWith("[screen] page:")).ToList();
            var splash = pages.FindLastIndex(l => l.Contains("Telneria.SplashPage"));
            Assert.True(splash >= 0 && pages.FindLastIndex(l => l.Contains("Telneria.Pages.LoginPage")) > splash);
            Assert.Empty(AppFixture.Unshipped(Screen.CurrentPage));
        }

        // J02
        [Fact]
        public async Task ASeededUserLogsInAndReachesTheMenu()
        {
            var menu = await LogIn(await LoginPage(), "demo.user", "Demo#2026");

            Assert.Equal("demo.user", Authenticator.Get().LoggedUser.username);
            Assert.Contains(menu, Screen.VisiblePages);
        }

        // J02: the login's token expires while the equipment's widgets load together
        [Fact]
        public async Task AnExpiredLoginIsRenewedOnceForTheCallsItRefusedTogether()
        {
            await LogIn(await LoginPage(), "demo.user", "Demo#2026");
            // Every token the server issued is now refused, so the widget calls below all fail
            // together on the first try.
            _app.Server.Tokens.ExpireAll();

            await AppFixture.TapOnTheRadar(123456);
            // The null-conditional makes a logout fail the assertion instead of throwing.
            Assert.Equal("demo.user", Authenticator.Get().LoggedUser?.username);
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordAndEmptyFields()
        {
            var login = await LoginPage();

            // With both fields empty the command stops at validation and sets the required-field
            // message.
            await AppFixture.OnMain(() => login.LoginCommand.Execute(null));
            Assert.Equal("This field is required", login.Info);

            await AppFixture.OnMain(() =>
            {
                login.Username = "demo.user";
                login.Password = "wrong";
                login.LoginCommand.Execute(null);
            });
            // Waits for the server's reply: the command can submit again and Info has been set.
            await AppFixture.Until(() => login.CanSubmit && login.Info != null);
            Assert.Equal("Wrong username or password", login.Info);
            Assert.IsType<LoginPage>(Screen.CurrentPage);
        }

        // J01: a stored login, kept by a start without the back-end
        [Fact]
        public async Task AStartWithAStoredLoginLogsInByItself()
        {
            await LogIn(await LoginPage(), "demo.user", "Demo#2026");
            // A start with the back-end unreachable must still end on the login page without
            // losing the stored login.
            await _app.Offline(async () =>
            {
                await _app.Start();
                await AppFixture.Shown<LoginPage>();
            });

            // Only lines written after this count are checked below, so the earlier logins in the
            // log don't count.
            var before = Screen.Lines.Count;
            await _app.Start();
            await AppFixture.Shown<SplashPage>();
            await AppFixture.InTheMenu();

            Assert.DoesNotContain(Screen.Lines.Skip(before), l => l.Contains("Telneria.Pages.LoginPage"));
        }

        // J12, J13
        [Fact]
        public async Task TheMenuFollowsThePermissionsAndLogsOut()
        {
            var menuPage = await LogIn(await LoginPage(), "demo.user", "Demo#2026");
            var menu = (FlyoutMenuViewModel)menuPage.Flyout.BindingContext;

            Assert.Equal("demo.user@telneria.example", menu.Email);
            var titles = menu.MenuItems.Select(i => i.Title).ToList();
            Assert.Contains("Locations", titles);
            Assert.Equal("Log out", titles.Last());
            // The hamburger icon is checked together with the item icons.
            Assert.Empty(AppFixture.Unshipped(menu.MenuItems.Select(i => i.IconSource).Append(menu.HamburgerIconSource)));

            await AppFixture.OnMain(() => menu.Select(titles.IndexOf("Locations")));
            Assert.IsType<LocationsPage>(((NavigationPage)menuPage.Detail).CurrentPage);

            // The calls still under way read the login while it ends.
            var reading = true;
            // Reads the login in a tight loop on another thread while logout runs; if Get throws,
            // the task faults and awaiting it fails the test.
            var calls = Task.Run(() => { while (Volatile.Read(ref reading)) Authenticator.Get(); });
            await AppFixture.OnMain(() => menu.Select(titles.Count - 1));
            await AppFixture.Shown<LoginPage>();
            // Volatile pairs with the read in the loop, so the loop sees the stop and the await at
            // the next step ends.
            Volatile.Write(ref reading, false);
            await calls;
            Assert.Null(Authenticator.Get().LoggedUser);
            // Logging out must remove the token from the secure storage file as well as from
            // memory.
            Assert.DoesNotContain("auth_token",
                File.ReadAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "secure_storage.json")));
        }
    
        // J13: the alert badge
        [Fact]
        public async Task AnExpiredSubscriptionShowsTheMenusAlertBadge()
        {
            const string instance = "ee000000-0000-4000-8000-000000123456";
            // Sets the plan status of one service instance in the fake server's shared store.
            void Status(string status) => _app.Server.Store.Update("serviceInstances", instance,
                r => r["plan"]!["status"] = status);
            Status("EXPIRED");
            try
            {
                var menu = (FlyoutMenuViewModel)(await LogIn(await LoginPage(), "demo.user", "Demo#2026")).Flyout.BindingContext;
                var settings = menu.MenuItems.Single(i => i.Title == "Account settings");
                // The badge text arrives after the menu is shown, so this polls until it is set.
                await AppFixture.Until(() => !string.IsNullOrEmpty(settings.DotText));
                Assert.Equal("baseline_drawer_notifications_24px", ((FileImageSource)menu.HamburgerIconSource).File);
                Assert.True(AppAlertEngine.Get().HasAlerts);
            }
            finally
            {
                // Restores ACTIVE even when an assertion fails, so later tests in the collection
                // see a live subscription.
                Status("ACTIVE");
            }
        }

        // J92
        [Fact]
        public async Task FullScreenPagesHideTheBarAndTheBigChartTurnsThePhone()
        {
            var page = await _app.Open();
            var activity = (Android.App.Activity)Screen.Activity;
            Assert.Equal(Android.Content.PM.ScreenOrientation.Portrait, activity.RequestedOrientation);

            Frame chart = null;
            // Polls until the data tab holds a frame with a tap recognizer; the assignment inside
            // the lambda keeps the frame that was found.
            await AppFixture.Until(() => (chart = AppFixture.Find<Frame>(page.FindByName<Pages.Equipment.Tabs.EquipmentDataTab>("DataPage"))
                .FirstOrDefault(f => f.GestureRecognizers.OfType<TapGestureRecognizer>().Any())) != null);
            await AppFixture.OnMain(() => ((TapGestureRecognizer)chart.GestureRecognizers[0]).SendTapped(chart));
            await AppFixture.Shown<Pages.Equipment.BigChart.BigChartPage>();
            Assert.Equal(Android.Content.PM.ScreenOrientation.Landscape, activity.RequestedOrientation);

            await Task.Delay(600);
            await Screen.PressBackAsync();
            await AppFixture.BackOnThePage(page);
            // Leaving the big chart must return the activity to portrait.
            Assert.Equal(Android.Content.PM.ScreenOrientation.Portrait, activity.RequestedOrientation);

            await AppFixture.Choose(page, "HACCP configuration");
            var recap = await AppFixture.Shown<Pages.Equipment.Settings.Haccp.HaccpConfigurationRecapPage>();
            Assert.False(NavigationPage.GetHasNavigationBar(recap));
            // The page's top padding is half the status bar's height.
            Assert.Equal(new Telneria.Droid.StatusBar().GetHeight() / 2, recap.Padding.Top);
        }
    }
}
