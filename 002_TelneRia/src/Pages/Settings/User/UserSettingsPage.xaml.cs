/*
 * Builds the user settings screen as three lists of option rows, each row holding an icon, a
 * translated label, an arrow and an action that opens another settings page. Each list's height is
 * fixed to its row count times one shared row height. The subscriptions row is added only when
 * permissions allow, after an alert check. One selection handler serves all three lists: it logs
 * out for the row without an action, and otherwise runs the row's action. The user's name label is
 * refreshed every time the page appears.
 */
using Telneria.Helpers;
using Telneria.Pages.Settings.User.Subscriptions;
using Telneria.Pages.PrivacyPolicy;
using Telneria.Pages.TermsOfService;
using Telneria.Services.Permissions;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsPage : ContentPage
    {
        public UserSettingsPage()
        {
            InitializeComponent();

            BindingContext = new UserSettingsViewModel();

            CreateItems();
        }

        /// <summary>
        /// Called from the constructor without being awaited. The first two lists are filled before
        /// any await. When the subscriptions permission is granted, the third list is filled only
        /// after the alert check resumes.
        /// </summary>
        private async void CreateItems()
        {
            // One height for every row, so each list is sized exactly to its rows.
            int rowHeight = 43;

            List<SettingsListOption> overviewPersonalDataItems = new List<SettingsListOption>()
            {
                new SettingsListOption("ic_generic_review_your_personal_information",
                    TranslationHelper.Translate("generic_review_your_personal_information"),
                    "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new PersonalInformationsSettings(), true), false),
            };
            overviewPersonalData.ItemsSource = overviewPersonalDataItems;
            // With one option this is 1 * 43 = 43.
            overviewPersonalData.HeightRequest = overviewPersonalDataItems.Count * rowHeight;

            List<SettingsListOption> overviewLoginDataItems = new List<SettingsListOption>()
            {
                new SettingsListOption("ic_username", TranslationHelper.Translate("generic_username"), "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new ChangeUsernameSettings(), true), false),
                new SettingsListOption("ic_generic_change_your_password",
                    TranslationHelper.Translate("generic_change_your_password"),
                    "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new ChangePasswordSettings(), true), false),
            };
            overviewLoginData.ItemsSource = overviewLoginDataItems;
            overviewLoginData.HeightRequest = overviewLoginDataItems.Count * rowHeight;

            // The logout row is recognised by its null action, not by its label, so it must stay
            // the only row without an action.
            List<SettingsListOption> overviewOtherItems = new List<SettingsListOption>()
            {
                new SettingsListOption("ic_notification",
                    TranslationHelper.Translate("generic_notifications"),
                    "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new NotificationsPreferencesSettings(), true), false),
                new SettingsListOption("ic_agreements", TranslationHelper.Translate("generic_terms_of_service"), "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new TermsOfServicePage(true), true), false),
                new SettingsListOption("ic_generic_privacy_policy",
                    TranslationHelper.Translate("generic_privacy_policy"),
                    "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new PrivacyPolicyPage(true), true), false),
                new SettingsListOption("ic_generic_exit", TranslationHelper.Translate("generic_logout"), "ic_arrow_right", null, false),
            };

            if (PermissionsService.PermitsAccessServiceSubscriptions)
            {
                AppAlertEngine.AlertInfo alertInfo = await AppAlertEngine.Get().CheckForAlerts();
                // Inserting at index 0 puts subscriptions first. The last argument carries
                // alertInfo.ExpiredSubs, where every other row passes false.
                overviewOtherItems.Insert(0, new SettingsListOption("ic_modify", TranslationHelper.Translate("generic_subscriptions"), "ic_arrow_right", async () => await App.NavigationService.NavigateAsync(new ActiveSubscriptionsSettings(), true), alertInfo.ExpiredSubs));
            }

            overviewOther.ItemsSource = overviewOtherItems;
            // This gives 4 * 43 = 172 without subscriptions, or 5 * 43 = 215 with them.
            overviewOther.HeightRequest = overviewOtherItems.Count * rowHeight;
        }

        /// <summary>
        /// Shared by all three lists, which is why it clears the selection on every list rather
        /// than only on the sender.
        /// </summary>
        private void overviewSettings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            async void OnDoubleClick()
            {
                // Seleziono un settaggio.
                SettingsListOption op = e.SelectedItem as SettingsListOption;
                // Resetting SelectedItem to null raises ItemSelected again with a null item, and
                // this check skips that second call.
                if (op != null)
                {
                    // Se non ho un'azione associata sono nella voce di logout
                    if (op.Action == null)
                    {
                        // Devo fare il logout.
                        await Authenticator.Get().LogoutAndGoToLogin();
                    }
                    else
                    {
                        // Esegue l'azione.
                        op.ExecuteAction();

                        // Ripristino la selezione.
                        overviewPersonalData.SelectedItem = null;
                        overviewLoginData.SelectedItem = null;
                        // Clearing the selection lets the same row be tapped again after returning
                        // to this page.
                        overviewOther.SelectedItem = null;
                    }
                }
            }

            // The row handling is passed as a local function, so it only runs through
            // CommonHelper.ManageDoubleClick.
            CommonHelper.ManageDoubleClick(OnDoubleClick);
        }

        protected override void OnAppearing()
        {
            // This runs on every appearance, including a return from pushed pages. It shows "name
            // surname", or an empty label when no user is logged in.
            lblUsername.Text = Authenticator.Get().LoggedUser == null ? string.Empty : Authenticator.Get().LoggedUser.name + " " + Authenticator.Get().LoggedUser.surname;
        }
    }
}
