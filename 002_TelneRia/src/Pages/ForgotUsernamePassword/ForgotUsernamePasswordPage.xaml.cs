/*
 * Hosts a Xamarin.Forms page whose view model reports back through a callback: a null result goes
 * to the field-error handler, and any other result is cast to a string pair and handed to the
 * caller's action.
 */
using Telneria.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.ForgotUsernamePassword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotUsernamePasswordPage : ContentPage
    {
        public static string TAG = "SignUpPage";
        public ForgotUsernamePasswordViewModel viewModel;

        public ForgotUsernamePasswordPage(Action<Tuple<string, string>> action)
        {
            InitializeComponent();
            // Any non-null value must be a Tuple<string, string>, or the cast throws
            // InvalidCastException.
            Action<Object> viewModelAction = (Object o) =>
            {
                if (o == null)
                {
                    OnCheckFieldError();
                }
                else
                {
                    action((Tuple<string, string>)o);
                }
            };

            // The public field and BindingContext hold the same view model instance.
            BindingContext = viewModel = new ForgotUsernamePasswordViewModel(ViewModels.UserViewModel.Mode.WITH_GENERIC_ACTION, viewModelAction);
        }

        private void OnCheckFieldError()
        {
            
        }
    }
}
