/*
 * Routes MessagingCenter messages for the sign-up page: REST client error messages go to a stored
 * handler, a null message runs the field check instead, and a message from the QR app page
 * installs a handler that forwards errors to OnErrorOccurred. Subscriptions are made while the
 * page is visible and removed when it disappears.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Telneria.Domains;
using Telneria.Pages.Dialog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.SignUp {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage {

        public static string TAG = "SignUpPage";

        public SignUpPage() {
            BindingContext = new SignUpViewModel();
            InitializeComponent();
        }

        public void SetOnErrorHandler(Action<Tuple<string, string>> action) {
            errorHandler = action;
            // Unsubscribing first keeps repeated calls, such as one on every appearance, from
            // stacking duplicate subscriptions.
            MessagingCenter.Unsubscribe<object>(this, GalmevexRestClient.TAG + " Error");
            MessagingCenter.Subscribe<object>(this, GalmevexRestClient.TAG + " Error", (o) => {
                if (o == null) {
                    OnCheckFieldError();
                    return;
                }
                // A non-null payload is cast to a string pair, so a payload of any other type
                // throws InvalidCastException here.
                action.Invoke((Tuple<string, string>)o);
            });
        }
        private Action<Tuple<string, string>> errorHandler;

        protected override void OnAppearing() {
            base.OnAppearing();
            // Re-subscribes the handler saved by an earlier call, since OnDisappearing removed its
            // subscription.
            if (errorHandler != null) {
                SetOnErrorHandler(errorHandler);
            }
            MessagingCenter.Subscribe<object>(this, SelectQRAppPage.TAG, (o) => {
                if (o == null) {
                    OnCheckFieldError();
                    return;
                }
                // Any non-null QR page message replaces the stored handler with one that calls
                // OnErrorOccurred.
                SetOnErrorHandler((message) => {
                    OnErrorOccurred(message);
                });
            });
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // The QR and error subscriptions are removed here; the error one is restored on appearing.
            MessagingCenter.Unsubscribe<object>(this, SelectQRAppPage.TAG);
            MessagingCenter.Unsubscribe<object>(this, GalmevexRestClient.TAG + " Error");
        }
    }
}
