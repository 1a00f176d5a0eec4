/*
 * A full-screen Xamarin.Forms page bound to a TestStepViewModel: each time it appears it puts the
 * model in its loading state, waits one second, then starts listening, while the back, close and
 * next handlers pass taps to the model.
 */
using System;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.TestStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestStepPage : ContentPage
    {
        private readonly TestStepViewModel _model;

        public TestStepPage(TestStepViewModel model)
        {
            _model = model;
            // The binding context is set before InitializeComponent, so the XAML bindings find the
            // model as soon as they are built.
            BindingContext = model;
            InitializeComponent();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _model.SetLoading();

            // This runs on every appearance, including a return to the page.
            await Task.Delay(1000);
            _model.StartListening();
        }

        private void OnBackTapped(object sender, System.EventArgs e)
        {
            _model.Back();
        }

        private void OnCloseTapped(object sender, System.EventArgs e)
        {
            _model.Close();
        }

        private void OnNext(object sender, EventArgs e)
        {
            _model.Next();
        }
    }
}
