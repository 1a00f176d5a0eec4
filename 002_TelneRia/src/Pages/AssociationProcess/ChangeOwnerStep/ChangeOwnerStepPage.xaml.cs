using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.ChangeOwnerStep
{
    /// <summary>
    /// Lets the user keep the location or hand it over to another customer by e-mail; the transfer
    /// itself is made when the association is saved.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeOwnerStepPage : ContentPage
    {
        private readonly ChangeOwnerViewModel viewModel;

        public ChangeOwnerStepPage(ChangeOwnerViewModel viewModel)
        {
            BindingContext = this.viewModel = viewModel;
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// With the form open the e-mail is checked and becomes the new owner; otherwise the owner
        /// stays and the process goes on.
        /// </summary>
        private void OnNextClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                viewModel.OwnerChanged = viewModel.ShowOtherForm;
                if (viewModel.ShowOtherForm)
                {
                    viewModel.SaveEmail();
                }
                else
                {
                    await viewModel.SetResult(null);
                }
            });
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await viewModel.Process.CloseProcess());
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await viewModel.Process.Previous(ChangeOwnerViewModel.TAG));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            return true;
        }
    }
}
