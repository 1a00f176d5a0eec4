/*
 * Hosts a full-screen side-selection step whose close, back and next actions go to the view
 * model's shared process object, each wrapped in a double-click guard.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep.SC4.SideSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SideSelectionStepPage : ContentPage
    {
        public SideSelectionStepPage(SideSelectionStepViewModel sideSelectionStepViewModel)
        {
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against the view model as the page is built.
            BindingContext = ViewModel = sideSelectionStepViewModel;

            InitializeComponent();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private SideSelectionStepViewModel ViewModel { get; }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await ViewModel.Process.CloseProcess());
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => ViewModel.Process.Previous(SideSelectionStepViewModel.TAG));
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button reuses the on-screen back handler, and returning true stops
            // the default page pop, so the process alone moves back.
            OnBackButtonPressed(null, null);

            return true;
        }

        private void OnNextClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (!ViewModel.IsClickEnabled)
                {
                    return;
                }

                // Clearing the flag while Next runs makes any tap during the await return early.
                ViewModel.IsClickEnabled = false;

                await ViewModel.Process.Next(SideSelectionStepViewModel.TAG, true);

                ViewModel.IsClickEnabled = true;
            });
        }
    }
}
