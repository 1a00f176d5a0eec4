/*
 * List page of company accounts, backed by a CompanyViewModel in COMPANY_ACCOUNT_LIST mode with no
 * callbacks and no user. The code-behind forwards search, pull-to-refresh and item-appearing
 * events to the view model. A tap on a User row becomes the view model's
 * EditCompanyAccountCommand.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.CompanyAccounts
{
    /// <summary>
    /// The accounts of the user's company: search, pages loaded as the list scrolls, a tap opens
    /// an account, the button adds one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyAccountsPage : ContentPage
    {
        public CompanyAccountsPage()
        {
            BindingContext = ViewModel = new CompanyViewModel(UserViewModel.Mode.COMPANY_ACCOUNT_LIST, null, null,
                null, null, null);
            InitializeComponent();
        }

        public CompanyViewModel ViewModel { get; }

        private void OnSearchButtonPressed(object sender, System.EventArgs e)
        {
            // The raw search bar text is handed over untrimmed; the view model applies it as the
            // filter.
            ViewModel.SetFilterSeachedText(SearchBar.Text);
        }

        private void OnRefreshing(object sender, System.EventArgs e)
        {
            ViewModel.ReloadList();
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Each appearing item is forwarded unchanged, with its sender, for the view model to
            // act on.
            ViewModel.OnListItemAppearing(sender, e);
        }

        private void OnUserTapped(object sender, ItemTappedEventArgs e)
        {
            // The selection is cleared first so the tapped row does not stay highlighted. Items
            // that are not a User are then ignored.
            UsersList.SelectedItem = null;
            if (e.Item is User user)
            {
                CommonHelper.ManageDoubleClick(() => ViewModel.EditCompanyAccountCommand.Execute(user));
            }
        }
    }
}
