/*
 * Drives the running app end to end through what follows a login (policy, terms, credentials
 * change, profile completion, device reclaim, trial), password recovery and sign-up, checking both
 * the pages shown and the records in the server's Store. Each test reaches a page through the
 * shared AppFixture, sets view-model properties and runs commands on the main thread, then waits
 * for the next page or a condition before asserting. Tests that change records wrap their body in
 * Restoring, or, for sign-up, delete what SigningUp made. The "App" collection gives every test
 * one fixture, and xUnit runs tests of one collection one at a time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Pages;
using Telneria.Pages.ChangeUsernameAndPassword;
using Telneria.Pages.CompleteUser;
using Telneria.Pages.ForgotUsernamePassword;
using Telneria.Pages.Main;
using Telneria.Pages.PrivacyPolicy;
using Telneria.Pages.Settings.User.SubscriptionsTrial;
using Telneria.Pages.SignUp;
using Telneria.Pages.TermsOfService;
using Telneria.Server;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area D: what follows a login (policy, terms, credentials, profile, reclaim, trial), recovery, sign-up.</summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// Keys of seeded server records; each test passes the one it reads, together with its
        /// collection, to Store.Find or Restoring.
        /// </summary>
        private const string NewUser = "a0000000-0000-4000-8000-000000000002",
            CustomerUser = "a0000000-0000-4000-8000-000000000004",
            IncompleteUser = "a0000000-0000-4000-8000-000000000005",
            DemoUser = "a0000000-0000-4000-8000-000000000001",
            Device123457 = "d0000000-0000-4000-8000-000000123457",
            Instance123458 = "ee000000-0000-4000-8000-000000123458";

        /// <summary>
        /// Holds the running app and its Server; the tests below share its state, which is why
        /// records are put back after each test.
        /// </summary>
        private readonly AppFixture _app;

        public AccountTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Tests both seed this store directly (Store.Update) and inspect it after driving the UI.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>Runs test, then puts back the records it may have changed as they were.</summary>
        private async Task Restoring(string collection, string[] guids, Func<Task> test)
        {
            // Reads each listed record before the test, in the order of guids, so the finally
            // block can write those versions back.
            var before = guids.Select(g => Store.Find(collection, g)).ToList();
            try
            {
                await test();
            }
            finally
            {
                // In finally, so a failing assertion still restores; each saved record replaces
                // whichever record now has the same key, so a renamed user or a device with a new
                // owner is returned to its seeded state for the next test.
                foreach (var record in before)
                    Store.Replace(collection, r => Store.Key(r) == Store.Key(record), record);
            }
        }

        private Task<UserViewModel> LoginPage() => _app.LoginPage();

        private static Task LogIn(UserViewModel login, string username, string password) =>
            AppFixture.TypeCredentials(login, username, password);

        private static Task<T> Shown<T>() where T : Page => AppFixture.Shown<T>();

        private static Task InTheMenu() => AppFixture.InTheMenu();

        private static Task Until(Func<bool> condition) => AppFixture.Until(condition);

        private static UserViewModel Form(Page page) => (UserViewModel)page.BindingContext;

        /// <summary>
        /// Executes the command with a null parameter on the main thread, as a tap would, and
        /// completes once that call has run.
        /// </summary>
        private static Task Run(System.Windows.Input.ICommand command) => AppFixture.OnMain(() => command.Execute(null));

        /// <summary>The document the page's web view loads from its address.</summary>
        private static Task<string> Loaded(Page page) =>
            new System.Net.Http.HttpClient().GetStringAsync(((UrlWebViewSource)AppFixture.Look(() => page.FindByName<WebView>("Webview").Source)).Url);

        /// <summary>
        /// Fills in the sign-up page for a new bar with the device's code and PIN and taps Sign up; then check
        /// runs, and the account the sign-up may have made goes.
        /// </summary>
        private async Task SigningUp(string device, string pin, Func<UserViewModel, Task> check)
        {
            var login = await LoginPage();
            await Task.Delay(600); // the app's double-tap guard
            // Opening sign-up from the login page's command rather than by navigating directly
            // keeps the login page underneath.
            await Run(login.SignUpCommand);
            var form = (await Shown<SignUpPage>()).viewModel;
            try
            {
                // All fields are set and SignUpUser runs in one main-thread callback, so the
                // command sees the complete form.
                await AppFixture.OnMain(() =>
                {
                    form.Email = "signup.user@newbar.example";
                    form.Name = "Sara";
                    form.Surname = "Neri";
                    form.CompanyName = "New Bar";
                    form.Username = "signup.user";
                    form.Password = "Signup#2026";
                    form.SerialNumberDevice = device;
                    form.PinUnlock = pin;
                    form.PrivacyPolicy = form.TermsOfUse = true;
                    form.SignUpUser.Execute(null);
                });
                // Waits until the form can be submitted again, which the tests treat as the end of
                // the sign-up request, whether it succeeded or was refused.
                await Until(() => form.CanSubmit);
                await check(form);
            }
            finally
            {
                // Cleanup finds the user by username because its key is made by the server; after
                // a refused sign-up nothing is found and nothing is removed, otherwise the user
                // and the company its company field names both go.
                var user = Store.FindBy(Store.Users, u => Store.Str(u, "username") == "signup.user");
                if (user != null)
                {
                    Store.Remove(Store.Users, Store.Key(user));
                    Store.Remove(Store.Companies, Store.Str(user, "company"));
                }
            }
        }

        // J03
        [Fact]
        public async Task ANewUserGoesThroughPolicyTermsAndCredentialsToTheMenu() => await Restoring(Store.Users, new[] { NewUser }, async () =>
        {
            // new.user has accepted neither document, so login must lead through policy, terms and
            // the credentials change before the menu.
            await LogIn(await LoginPage(), "new.user", "Welcome#1");

            await Run(Form(await Shown<PrivacyPolicyPage>()).AcceptPrivacyPolicyCommand);
            await Run(Form(await Shown<TermsOfServicePage>()).AcceptTermsOfServiceCommand);
            var credentials = Form(await Shown<ChangeUsernameAndPasswordPage>());
            await AppFixture.OnMain(() =>
            {
                credentials.Username = "chain.user";
                credentials.NewPassword = credentials.PasswordRepeat = "Chained#2026";
                credentials.ChangeUsernameAndPasswordCommand.Execute(null);
            });
            await InTheMenu();

            Assert.Equal("chain.user", Authenticator.Get().LoggedUser.username);
            // Screen.Lines logs page changes; comparing the last policy entry with the last terms
            // entry checks the order even when earlier tests opened these pages too.
            var pages = Screen.Lines.Where(l => l.StartsWith("[screen] page:")).ToList();
            var policy = pages.FindLastIndex(l => l.Contains("PrivacyPolicyPage"));
            Assert.True(policy >= 0 && policy < pages.FindLastIndex(l => l.Contains("TermsOfServicePage")));
        });

        // J04
        [Fact]
        public async Task AcceptingThePrivacyPolicyIsKeptOnTheServer() => await Restoring(Store.Users, new[] { NewUser }, async () =>
        {
            await LogIn(await LoginPage(), "new.user", "Welcome#1");
            var policy = await Shown<PrivacyPolicyPage>();
            // Loaded fetches the web view's address over HTTP, so this checks the page points at a
            // document the server serves, not only that the page opened.
            Assert.Contains("<h1>Privacy policy</h1>", await Loaded(policy));

            await Run(Form(policy).AcceptPrivacyPolicyCommand);
            await Shown<TermsOfServicePage>();

            // Only the policy flag is set now; terms stay false until their page is accepted.
            Assert.True(Store.Find(Store.Users, NewUser)["privacyPolicyOK"]!.GetValue<bool>());
            Assert.False(Store.Find(Store.Users, NewUser)["termsOfServiceOK"]!.GetValue<bool>());
        });

        // J05
        [Fact]
        public async Task AcceptingTheTermsIsKeptOnTheServer() => await Restoring(Store.Users, new[] { NewUser }, async () =>
        {
            // With the policy already accepted, login must go straight to the terms page.
            Store.Update(Store.Users, NewUser, u => u["privacyPolicyOK"] = true);
            await LogIn(await LoginPage(), "new.user", "Welcome#1");

            var terms = await Shown<TermsOfServicePage>();
            Assert.Contains("<h1>Terms of service</h1>", await Loaded(terms));
            await Run(Form(terms).AcceptTermsOfServiceCommand);
            await Shown<ChangeUsernameAndPasswordPage>();

            Assert.True(Store.Find(Store.Users, NewUser)["termsOfServiceOK"]!.GetValue<bool>());
            // Both the server record and the Authenticator's logged user must carry the
            // acceptance.
            Assert.True(Authenticator.Get().LoggedUser.termsOfServiceOK);
        });

        // J04, J05: read from the sign-up page, before any login
        [Fact]
        public async Task TheSignUpPageOpensThePrivacyPolicyAndTheTerms()
        {
            var login = await LoginPage();
            await Task.Delay(600); // the app's double-tap guard
            await Run(login.SignUpCommand);
            var signUp = await Shown<SignUpPage>();

            // Tap calls the page's named tap handler; no record changes, so this test needs no
            // Restoring.
            await AppFixture.Tap(signUp, "OnPrivacyPolicyTapped");
            Assert.Contains("<h1>Privacy policy</h1>", await Loaded(await Shown<PrivacyPolicyPage>()));
            // Going back one page returns to the same sign-up page, so the second tap is made from
            // it.
            await AppFixture.OnMain(() => App.NavigationService.GoBack(1));
            await Shown<SignUpPage>();
            await AppFixture.Tap(signUp, "OnTermsOfServiceTapped");
            Assert.Contains("<h1>Terms of service</h1>", await Loaded(await Shown<TermsOfServicePage>()));
        }

        // J06
        [Fact]
        public async Task AForcedCredentialsChangeLetsTheUserLogInWithTheNewPair() => await Restoring(Store.Users, new[] { NewUser }, async () =>
        {
            // With both documents accepted, login leads directly to the forced credentials change.
            Store.Update(Store.Users, NewUser, u => { u["privacyPolicyOK"] = true; u["termsOfServiceOK"] = true; });
            await LogIn(await LoginPage(), "new.user", "Welcome#1");

            var form = Form(await Shown<ChangeUsernameAndPasswordPage>());
            await AppFixture.OnMain(() =>
            {
                form.Username = "new.user";
                form.NewPassword = "Short";
                form.PasswordRepeat = "Short";
                form.ChangeUsernameAndPasswordCommand.Execute(null);
            });
            // Asserted right after the main-thread call with no Until, so it relies on the error
            // being set during Execute.
            Assert.True(form.HasNewPasswordError);

            await AppFixture.OnMain(() =>
            {
                form.Username = "fresh.user";
                form.NewPassword = form.PasswordRepeat = "Fresh#2026";
                form.ChangeUsernameAndPasswordCommand.Execute(null);
            });
            await InTheMenu();
            Assert.Equal("fresh.user", Store.Str(Store.Find(Store.Users, NewUser), "username"));

            // Logging in again with the new pair shows the server kept both the username and the
            // password.
            await LogIn(await LoginPage(), "fresh.user", "Fresh#2026");
            await InTheMenu();
            Assert.Equal("fresh.user", Authenticator.Get().LoggedUser.username);
        });

        // J07
        [Fact]
        public async Task AnIncompleteUserCompletesTheSurname() => await Restoring(Store.Users, new[] { IncompleteUser }, async () =>
        {
            await LogIn(await LoginPage(), "incomplete.user", "Profile#1");

            var form = Form(await Shown<CompleteUserPage>());
            Assert.Equal("Ivo", form.Name);
            // Submitting with the surname still empty must flag the surname.
            await Run(form.CompleteUserCommand);
            Assert.True(form.HasSurnameError);

            await AppFixture.OnMain(() =>
            {
                form.Surname = "Bianchi";
                form.Phone = "390212345675"; // the page takes digits only
                form.CompleteUserCommand.Execute(null);
            });
            // Info stays null when the completion succeeds.
            await Until(() => form.CanSubmit);
            Assert.Null(form.Info);
            await InTheMenu();

            var user = Store.Find(Store.Users, IncompleteUser);
            Assert.Equal("Bianchi", Store.Str(user, "surname"));
            // The server must clear incompleteData along with saving the surname.
            Assert.False(user["incompleteData"]!.GetValue<bool>());
        });

        // J08
        [Fact]
        public async Task AForgottenPasswordIsRecoveredWithTheMailedCode() => await Restoring(Store.Users, new[] { DemoUser }, async () =>
        {
            var login = await LoginPage();
            await Task.Delay(600); // the app's double-tap guard
            await Run(login.ForgotUsernamePasswordCommand);
            var page = await Shown<ForgotUsernamePasswordPage>();
            var form = page.viewModel;
            Assert.Contains("Enter the e-mail address of your account: we will send you a code to choose a new username and password.", AppFixture.Texts(page));

            await AppFixture.OnMain(() =>
            {
                form.Email = "demo.user@telneria.example";
                form.NextForgotUsernamePasswordCommand.Execute(null);
            });
            // The second part of the form, for code and new credentials, shows once the address
            // has been accepted.
            await Until(() => form.IsSecondStackLayoutVisible);
            // The code is read from the user's _otp field in the store instead of from a mail.
            var otp = Store.Str(Store.Find(Store.Users, DemoUser), "_otp");
            Assert.NotNull(otp);

            Task Submit(string code) => AppFixture.OnMain(() =>
            {
                form.OtpCode = code;
                form.Username = "demo.user";
                form.Password = form.PasswordRepeat = "Recovered#1";
                form.NextForgotUsernamePasswordCommand.Execute(null);
            });
            // A wrong code first must produce the error and leave the form in place, before the
            // real code is tried.
            await Submit("000000");
            await Until(() => form.OtpCodeError == "The code is wrong or has expired");
            await Submit(otp);
            await Shown<LoginPage>();
            // The same login view model is shown again with the new pair filled in, so the
            // reference taken at the start sees it.
            await Until(() => login.Password == "Recovered#1");
            Assert.Equal("demo.user", login.Username);
            Assert.Equal("Recovered#1", Store.Str(Store.Find(Store.Users, DemoUser), "_password"));

            // Running login with the filled-in pair closes the loop.
            await Run(login.LoginCommand);
            await InTheMenu();
        });

        // J09
        [Fact]
        public async Task SigningUpWithADeviceAndItsPinCreatesTheAccount() => await Restoring(Store.Devices, new[] { Device123457 },
            () => SigningUp("SC4-123457", "7315", async form =>
            {
                // The ?? chain yields the first non-null message, so one assertion proves no info
                // and none of the five field errors was set.
                Assert.Null(form.Info ?? form.EmailError ?? form.UsernameError ?? form.PasswordError ?? form.SerialNumberError ?? form.PinUnlockError);
                await InTheMenu();

                var user = Store.FindBy(Store.Users, u => Store.Str(u, "username") == "signup.user");
                Assert.NotNull(user);
                Assert.Equal("signup.user", Authenticator.Get().LoggedUser.username);
                // Sign-up must make the device's dataOwnerGuid the new user's company.
                Assert.Equal(Store.Str(user, "company"), Store.Str(Store.Find(Store.Devices, Device123457), "dataOwnerGuid"));
                // No reclaim may be left pending after sign-up.
                Assert.Null(Authenticator.Get().GetReclaimedDevice());
            }));

        // J09, J10: a customer's device, which its claim after the first login would refuse, is refused at sign-up
        [Fact]
        public async Task ADeviceItsClaimWouldRefuseIsRefusedAtSignUp() => await SigningUp("SC2-123458", "2604", form =>
        {
            // The refusal shows on the PIN field, the sign-up page stays, and no user is stored;
            // with nothing changed, no Restoring is needed.
            Assert.Equal("The device cannot change owner", form.PinUnlockError);
            Assert.IsType<SignUpPage>(Screen.CurrentPage);
            Assert.Null(Store.FindBy(Store.Users, u => Store.Str(u, "username") == "signup.user"));
            return Task.CompletedTask;
        });

        // J10
        [Fact]
        public async Task ADeviceReclaimedAtLoginBecomesTheCompanys() => await Restoring(Store.Devices, new[] { Device123457 }, async () =>
        {
            var login = await LoginPage();
            // The reclaim is set on the Authenticator before login; logging in must hand the
            // device to the user's company and clear it.
            Authenticator.Get().SetReclaimedDevice(new DeviceReclaim("7315", "SC4-123457"));

            await LogIn(login, "customer.user", "Customer#1");
            await InTheMenu();

            Assert.Equal(Store.Str(Store.Find(Store.Users, CustomerUser), "company"),
                Store.Str(Store.Find(Store.Devices, Device123457), "dataOwnerGuid"));
            Assert.Null(Authenticator.Get().GetReclaimedDevice());
        });

        // J11
        [Fact]
        public async Task AnAvailableTrialIsActivatedAfterLogin() => await Restoring(Store.ServiceInstances, new[] { Instance123458 }, async () =>
        {
            await LogIn(await LoginPage(), "customer.user", "Customer#1");

            var page = await Shown<SubscriptionTrialPage>();
            var trials = (SubscriptionTrialViewModel)page.BindingContext;
            // Waits for the plans to load; customer.user must be offered exactly one.
            await Until(() => trials.PlanInfos.Count == 1);
            Assert.Equal("SC2-123458", trials.PlanInfos[0].ServiceInstance.entityName);

            await AppFixture.OnMain(() =>
            {
                // The start handler is private, so after selecting the card a user would pick, it
                // is invoked by reflection with a null sender and empty args.
                var cards = page.FindByName<PanCardView.CoverFlowView>("CoverFlowView");
                cards.SelectedItem = trials.PlanInfos[0];
                typeof(SubscriptionTrialPage).GetMethod("OnStartTrialTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .Invoke(page, new object[] { null, EventArgs.Empty });
            });
            await InTheMenu();

            // The service instance's plan must now be an active trial.
            var plan = Store.Find(Store.ServiceInstances, Instance123458)["plan"]!;
            Assert.Equal("TRIAL", (string)plan["plan"]);
            Assert.Equal("ACTIVE", (string)plan["status"]);
        });
    }
}
