/*
 * Lets the user find or add telemetry devices during the association process, with the view model
 * doing the work. The constructor binds the view model, builds the page and its bottom panel
 * buttons, then switches to full screen. Search, add, close, back and item-tap events pass
 * straight to the view model or its process.
 */
using Bluetooth;
using Telneria.GraphicElements;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeviceStepPage : ContentPage
{
    private ExpandableBottomPanelButton addDeviceButton;
    private ExpandableBottomPanelButton searchButton;

    private readonly DeviceStepViewModel viewModel;

    public DeviceStepPage(DeviceStepViewModel viewModel)
    {
        // Assigned before InitializeComponent so XAML bindings find the view model as soon as they
        // are built.
        BindingContext = this.viewModel = viewModel;
        InitializeComponent();
        // Must follow InitializeComponent, because BottomPanel is created by it.
        AddBottomPanelButtons();
        ContentPageHelper.SetFullScreenMode(this, true);
    }

    private void AddBottomPanelButtons()
    {
        searchButton = new ExpandableBottomPanelButton(
            new StatedFloatingActionButton(
                ImageSource.FromFile("ic_search"),
                (_, _) =>
                {
                    viewModel.SearchDevice();
                    // The lambda reads the field when tapped, after it has been assigned, and
                    // resets the button once the search call returns.
                    searchButton.Button.SetReady();
                }),
            TranslationHelper.Translate("generic_search_by_device_code"));

        // Without reclaim permission only search is offered, and addDeviceButton stays null.
        BottomPanel.Buttons = PermissionsService.PermitsDeviceReclaim
            ? new[]
            {
                searchButton,
                addDeviceButton = new ExpandableBottomPanelButton(
                    new StatedFloatingActionButton(
                        ImageSource.FromFile("ic_add"),
                        async (_, _) =>
                        {
                            viewModel.AddDevice();
                            addDeviceButton.Button.SetReady();
                        }),
                    TranslationHelper.Translate("generic_add_device"))
            }
            : new[] { searchButton };
    }

    private void OnCloseProcess(object sender, System.EventArgs e) =>
        CommonHelper.ManageDoubleClick(async () => await viewModel.Process.CloseProcess());

    protected override bool OnBackButtonPressed()
    {
        viewModel.Process.CloseProcess();
        // Returning true consumes the back press, so closing goes through the process rather than
        // a plain page pop.
        return true;
    }

    private void OnDeviceTapped(object sender, ItemTappedEventArgs e) =>
        CommonHelper.ManageDoubleClick(() => viewModel.OnDeviceTapped((TelemetryDevice)e.Item));

    /// <summary>
    /// Starts a Bluetooth scan each time the page appears, including when the user returns to it.
    /// </summary>
    protected override void OnAppearing() => BleManager.Instance.Scan();
}
