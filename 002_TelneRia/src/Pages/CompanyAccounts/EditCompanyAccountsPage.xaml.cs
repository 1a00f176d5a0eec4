using System;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.CompanyAccounts
{
    /// <summary>
    /// One account of the user's company: its role, enabled or not, a new password by e-mail, or
    /// its deletion. The list that opened it hears of each change through the callbacks.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCompanyAccountsPage : ContentPage
    {
        public EditCompanyAccountsPage(User user, Action<string> onAccountDeleted,
            Action<Tuple<string, User>> onUserEnabled, Action<Tuple<string, User>> onUserRoleChanged)
        {
            BindingContext = ViewModel = new CompanyViewModel(UserViewModel.Mode.COMPANY_ACCOUNT_EDIT, null, user,
                onAccountDeleted, onUserEnabled, onUserRoleChanged);
            InitializeComponent();
        }

        public CompanyViewModel ViewModel { get; }

        private void OnChangeRoleClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (ViewModel.AvailableRoles == null || ViewModel.AvailableRolesIndex < 0
                    || ViewModel.AvailableRoles[ViewModel.AvailableRolesIndex].code == null)
                    return;

                if (await DisplayAlert(TranslationHelper.Translate("generic_are_you_sure_to_proceed"), string.Empty,
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
                    ViewModel.ChangeUserRole();
                else
                    ViewModel.ResetAvailableRoleIndex();
            });
        }

        /// <summary>
        /// Only a change the user made counts: the switch also moves when the page is filled and
        /// when a failed request puts it back, and then it matches the account's state.
        /// </summary>
        private void OnEnabledToggled(object sender, ToggledEventArgs e)
        {
            var user = ViewModel.UserViewModel.User;
            if (user == null || user.enabled == e.Value)
                return;

            ViewModel.UserViewModel.IsEnabled = e.Value;
            ViewModel.EnableUserORDisableUser();
        }

        private void OnResetPasswordClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (await DisplayAlert(TranslationHelper.Translate("generic_are_you_sure_to_proceed"),
                        ViewModel.AccountResetPasswordText,
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
                    ViewModel.ResetPassowrd();
            });
        }

        private void OnDeleteClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (await DisplayAlert(TranslationHelper.Translate("generic_are_you_sure_to_proceed"),
                        TranslationHelper.Translate("generic_delete_account_disclaimer"),
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                        CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
                    ViewModel.DeleteAccount();
            });
        }
    }
}
