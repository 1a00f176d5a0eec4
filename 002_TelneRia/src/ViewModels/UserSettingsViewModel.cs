/*
 * Holds the signed-in user's display name for a settings view; the name is built once from
 * Authenticator's logged user, and OnChangeCommand is not assigned here.
 */
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    class UserSettingsViewModel : BaseViewModel
    {
        public Command OnChangeCommand { get; set; }

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// The initializer runs once, before the constructor body: it gives "name surname", or an
        /// empty string when nobody is logged in, and later logins are not reflected unless
        /// Username is set.
        /// </summary>
        private string username = Authenticator.Get().LoggedUser == null ? string.Empty : Authenticator.Get().LoggedUser.name + " " + Authenticator.Get().LoggedUser.surname;

        public UserSettingsViewModel()
        {
        }
    }
}
