/*
 * Shows the thermostat step of an association process full screen. The close and back buttons and
 * the hardware back key all go through a double-click guard to the view model's process, which
 * closes the process or steps back from this step's tag.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.ThermostatStep;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ThermostatStepPage : ContentPage
{
    public ThermostatStepViewModel ViewModel { get; set; }

    public ThermostatStepPage(ThermostatStepViewModel viewModel) {
        // The view model is assigned before the XAML loads, so bindings resolve against it.
        BindingContext = ViewModel = viewModel;
        InitializeComponent();
        ContentPageHelper.SetFullScreenMode(this, true);
    }

    void OnCloseProcess(object sender, EventArgs e) =>
        CommonHelper.ManageDoubleClick(async () => await ViewModel.Process.CloseProcess());

    void OnBackButtonPressed(object sender, EventArgs e) =>
        CommonHelper.ManageDoubleClick(async () =>
            await ViewModel.Process.Previous(ThermostatStepViewModel.TAG));

    /// <summary>
    /// Returning true cancels the default back navigation, so the process decides where to go.
    /// </summary>
    protected override bool OnBackButtonPressed() {
        OnBackButtonPressed(null, null);

        return true;
    }
}
