/*
 * Shows a full-screen step page that renders a live signal-power widget from its view model and
 * passes close and back actions to the view model's Process. The constructor hands the page to the
 * view model as PageBuilder before calling Init.
 */
using Telneria.Helpers;
using Telneria.Pages.Equipment.Widget;
using Telneria.ViewModels.AssociationProcess;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.NetworkStatusStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkStatusStep : ContentPage
    {
        public NetworkStatusStepViewModel ViewModel { get; set; }

        public NetworkStatusStep(NetworkStatusStepViewModel viewModel)
        {
            // Setting BindingContext before InitializeComponent lets the XAML bindings resolve
            // against the view model as soon as they load.
            BindingContext = ViewModel = viewModel;
            ViewModel.PageBuilder = this;
            ViewModel.Init();
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                await ViewModel.Process.CloseProcess();
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                ViewModel.Process.Previous(NetworkStatusStepViewModel.TAG);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button reuses the toolbar back handler; returning true marks it
            // handled, so the platform does not pop the page itself.
            OnBackButtonPressed(null, null);
            return true;
        }

        protected override void OnAppearing()
        {
            // Clears IsNextRefreshing every time the page appears, including on return from a
            // later step.
            ViewModel.IsNextRefreshing = false;
        }

        public void RenderSignalPower()
        {
            // A null SignalPower empties and hides the stack instead of rendering a widget.
            if (ViewModel.SignalPower == null)
            {
                NetworkStatusRealTimeStack.Children.Clear();
                NetworkStatusRealTimeStack.IsVisible = false;
                return;
            }
            // Render Signal Power
            NetworkStatusRealTimeStack.Children.Clear();
            // Because the stack is cleared first, repeated calls leave exactly one widget.
            NetworkStatusRealTimeStack.IsVisible = true;
            var networkStatusWidget = new NetworkStatusLiveWidget(ViewModel.SignalPower);
            NetworkStatusRealTimeStack.Children.Add(networkStatusWidget);
        }
    }
}
