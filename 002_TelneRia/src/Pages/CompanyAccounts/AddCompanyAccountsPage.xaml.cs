using System;
using Telneria.Models.Api;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.CompanyAccounts
{
    /// <summary>
    /// A new account of the user's company (name, surname, e-mail, role); it gets its password by
    /// e-mail. The created user is handed to onCreated.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCompanyAccountsPage : ContentPage
    {
        public AddCompanyAccountsPage(Action<User> onCreated)
        {
            BindingContext = ViewModel = new CompanyViewModel(UserViewModel.Mode.COMPANY_ACCOUNT_NEW,
                o =>
                {
                    if (o is User user)
                        onCreated?.Invoke(user);
                }, null, null, null, null);
            InitializeComponent();
        }

        public CompanyViewModel ViewModel { get; }
    }
}
