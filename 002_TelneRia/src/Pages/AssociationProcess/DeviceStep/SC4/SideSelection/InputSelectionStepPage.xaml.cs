/*
 * Builds the input-selection screen for the first side of the device chosen in the side-selection
 * step. Each data source on that side appears either as an unconfigured tile with a configure
 * action, or grouped under the equipment it targets, with a mask image. RebuildView does all the
 * building; the view model can call it again through the notifier registered in the constructor.
 * Both kinds of tile store an InputSelectionStepResult on the view model and open the input
 * configuration page, and configured tiles can also delete their configuration. IsClickEnabled is
 * a shared gate that blocks a second tap action while one is running.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.AssociationProcess.DeviceStep.SC4.InputConfiguration;
using Telneria.Templates;

namespace Telneria.Pages.AssociationProcess.DeviceStep.SC4.SideSelection
{
    using Equipment = Telneria.Models.Api.EquipmentModels.Equipment;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputSelectionStepPage : ContentPage
    {
        private InputSelectionStepViewModel viewModel { get; }
        /// <summary>
        /// Used only as the second number in the configured-count description; nothing here limits
        /// how many inputs can be configured.
        /// </summary>
        private static readonly int MAX_INPUTS_NUMBER = 10;

        public InputSelectionStepPage(InputSelectionStepViewModel viewModel)
        {
            BindingContext = this.viewModel = viewModel;
            // Lets the view model ask for a full rebuild of this page from its current data.
            viewModel.SetUINotifier(() => { this.RebuildView(); });
            InitializeComponent();

            // The first build runs after InitializeComponent, because RebuildView fills
            // ImgContainer, NotConfiguredLayout and ConfiguredLayout, which are defined in the
            // XAML.
            RebuildView();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// Rebuilds the whole screen on every call; clearing the three containers first keeps
        /// repeated calls from adding duplicate views.
        /// </summary>
        public void RebuildView()
        {
            // Clear views
            ImgContainer.Children.Clear();
            NotConfiguredLayout.Children.Clear();
            ConfiguredLayout.Children.Clear();

            // An ordered list of pairs is used instead of a dictionary, and Add matches equipment
            // by core.guid, so equipment groups appear in the order each equipment is first met.
            List<KeyValuePair<Equipment, List<DataSource>>> configuredInputs =
                new List<KeyValuePair<Equipment, List<DataSource>>>();

            // Only the first side is read; an empty deviceSides list would throw here.
            DeviceSide deviceSide =
                viewModel.process.SideSelectionStepViewModel.GetResult().DevConfigurationBackbone.deviceStructure.deviceSides[0];
            viewModel.Description1 =
                string.Format(TranslationHelper.Translate("generic_this_is_synoptic"), deviceSide.name);
            // Sorts the shared guid list in place, so tiles and masks follow guid string order,
            // not name order.
            deviceSide.dataSources.Sort();
            foreach (string guid in deviceSide.dataSources)
            {
                DataSource ds = viewModel.process.SideSelectionStepViewModel.GetResult()
                    .DevConfigurationBackbone.GetDataSource(guid);

                // Without a DevConfiguration, every source is shown as not configured.
                if (viewModel.process.SideSelectionStepViewModel.GetResult().DevConfiguration != null)
                {
                    int index = viewModel.process.SideSelectionStepViewModel.GetResult().DevConfiguration
                        .GetConfiguredSourceIndex(guid);
                    // A source counts as configured only when it has a configuration entry (index
                    // >= 0) and data for its target equipment is available; otherwise it falls
                    // through to the unconfigured tiles.
                    if (index >= 0 &&
                        viewModel.process.SideSelectionStepViewModel.GetResult()
                            .HasEquipmentData(viewModel.process.SideSelectionStepViewModel.GetResult()
                                .DevConfiguration.dataConfiguration[index].targetEquipmentGuid))
                    {
                        Equipment equipment = viewModel.process.SideSelectionStepViewModel.GetResult()
                            .GetEquipment(viewModel.process.SideSelectionStepViewModel.GetResult().DevConfiguration
                                .dataConfiguration[index].targetEquipmentGuid);
                        Add(configuredInputs, equipment, ds);
                        // Mask images are added only for configured sources, one per source, in
                        // sorted guid order.
                        AddMask(ds);
                        continue;
                    }
                }

                DeviceInputTmp inputTmp = new DeviceInputTmp(ds);
                // Only DataSource is set, so Equipment, DeviceModel and DiagnosticType keep their
                // defaults, unlike configured tiles.
                InputSelectionStepResult result = new InputSelectionStepResult();
                result.DataSource = ds;
                inputTmp.SetConfigureButtonAction(async () =>
                {
                    // Clearing the flag before any await drops taps that arrive while this action
                    // or another tile's action is running.
                    if(!viewModel.IsClickEnabled) return;
                    viewModel.IsClickEnabled = false;

                    // Wait() blocks until SetResult completes, so the selection is stored before a
                    // new InputConfigurationStepViewModel is built from the same process.
                    viewModel.SetResult(result).Wait();
                    viewModel.InputConfigurationStepViewModel =
                        new InputConfigurationStepViewModel(viewModel.process);
                    await App.NavigationService.NavigateAsync(
                        new InputConfigurationStepPage(viewModel.InputConfigurationStepViewModel), true);
                    
                    viewModel.IsClickEnabled = true;
                });
                // A negative top margin pulls each tile up against the one before it.
                inputTmp.Margin = new Thickness(0, -8, 0, 0);
                NotConfiguredLayout.Children.Add(inputTmp);
            }

            BuildConfiguredInputsLayout(configuredInputs);

            // The unconfigured section is hidden when every source was configured.
            NotConfiguredContainer.IsVisible = NotConfiguredLayout.Children.Count > 0;
        }

         /// <summary>
         /// With count 3, the text is the "number input" template formatted with 3 and 10; with
         /// count 0, the generic "configure all" text is used instead.
         /// </summary>
         private void SetConfiguredDescription(int count)
        {
            if (count == 0)
            {
                viewModel.Description2 = TranslationHelper.Translate("generic_configure_all_info_text");
            }
            else
            {
                viewModel.Description2 = string.Format(
                    TranslationHelper.Translate("generic_configure_number_input_info_text"), count,
                    MAX_INPUTS_NUMBER);
            }
        }

        private void BuildConfiguredInputsLayout(
            List<KeyValuePair<Equipment, List<DataSource>>> configuredInputs)
        {
            // Counts configured data sources across all groups, not equipment groups.
            int count = 0;

            foreach (KeyValuePair<Equipment, List<DataSource>> pair in configuredInputs)
            {
                StackLayout layout = new StackLayout();
                layout.Margin = new Thickness(0, 16, 0, 0);
                layout.Orientation = StackOrientation.Vertical;

                Label label = new Label();
                label.Text = TranslationHelper.Translate("generic_equipment") + " \"" + pair.Key.core.BaseDisplayName + "\"";
                layout.Children.Add(label);

                foreach (DataSource ds in pair.Value)
                {
                    count++;

                    DeviceInputTmp inputTmp = new DeviceInputTmp(ds);
                    InputSelectionStepResult result = new InputSelectionStepResult();
                    result.Equipment = pair.Key;
                    result.DataSource = ds;
                    // Both lookups assume ds has a configuration entry, which holds because only
                    // sources that passed the index >= 0 check in RebuildView are grouped.
                    result.DeviceModel = viewModel.process.SideSelectionStepViewModel.GetResult()
                        .GetDeviceModel(viewModel.process.SideSelectionStepViewModel.GetResult().DevConfiguration
                            .GetDataConfiguration(ds.guid).dataAcquisitions.deviceModelGuid);
                    result.DiagnosticType = viewModel.process.SideSelectionStepViewModel.GetResult()
                        .DevConfiguration.dataConfiguration[
                            viewModel.process.SideSelectionStepViewModel.GetResult().DevConfiguration
                                .GetConfiguredSourceIndex(ds.guid)]
                        .diagnosticType;

                    inputTmp.SetConfigured(result,
                        async () =>
                        {
                            if(!viewModel.IsClickEnabled) return;
                            viewModel.IsClickEnabled = false;
                            
                            viewModel.SetResult(result).Wait();
                            viewModel.InputConfigurationStepViewModel =
                                new InputConfigurationStepViewModel(viewModel.process);
                            await App.NavigationService.NavigateAsync(
                                new InputConfigurationStepPage(viewModel.InputConfigurationStepViewModel), true);
                            
                            viewModel.IsClickEnabled = true;
                        },
                        async () =>
                        {
                            if(!viewModel.IsClickEnabled) return;
                            viewModel.IsClickEnabled = false;
                            
                            // The configuration is deleted only when the user confirms; the gate
                            // stays closed until the dialog and the deletion finish.
                            if (await DisplayAlert(TranslationHelper.Translate("generic_disconnect"),
                                string.Format(TranslationHelper.Translate("confirm_disconnect_info_text"),
                                    result.DataSource.name),
                                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
                            {
                                await viewModel.DeleteConfiguration(result.DataSource.guid);
                            }
                            
                            viewModel.IsClickEnabled = true;
                        });
                    inputTmp.Margin = new Thickness(0, -12, 0, 0);
                    layout.Children.Add(inputTmp);
                }

                ConfiguredLayout.Children.Add(layout);
            }

            // Visibility depends on the number of equipment groups; each group holds at least one
            // source.
            ConfiguredLayout.IsVisible = configuredInputs.Count > 0;

            SetConfiguredDescription(count);
        }

        /// <summary>
        /// Groups ds under the equipment with the same core.guid, or starts a new group. For
        /// example, sources A and B on eq1 and C on eq2 give [(eq1,[A,B]), (eq2,[C])]. The pair is
        /// a struct, but Value is a list reference, so the Add below changes the stored group.
        /// </summary>
        public void Add(List<KeyValuePair<Equipment, List<DataSource>>> source, Equipment eq, DataSource ds)
        {
            foreach (KeyValuePair<Equipment, List<DataSource>> keyValuePair in source)
            {
                if (keyValuePair.Key.core.guid.Equals(eq.core.guid))
                {
                    keyValuePair.Value.Add(ds);
                    return;
                }
            }

            KeyValuePair<Equipment, List<DataSource>> pair =
                new KeyValuePair<Equipment, List<DataSource>>(eq, new List<DataSource>() {ds});
            source.Add(pair);
        }

        public void AddMask(DataSource ds)
        {
            Image image = new Image();
            // For ds.name "in1", a default diagnostic type with a state widget gives
            // "ic_mask_in1_orange", one without gives "ic_mask_in1_blue", and no default type
            // gives "ic_mask_in1".
            image.Source = "ic_mask_" + ds.name + (ds.defaultDiagnosticType != null
                ? (ds.defaultDiagnosticType.hasStateWidgetRepresentation() ? "_orange" : "_blue")
                : "");
            image.HeightRequest = 150;
            ImgContainer.Children.Add(image);
        }

        protected override async void OnAppearing()
        {
            // The configuration is refreshed before base.OnAppearing runs.
            await viewModel.UpdateConfiguration();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag is set on the view model each time the page is left.
            viewModel.IsRefreshing = true;
        }

        /// <summary>
        /// The double-click guard wraps closing the whole association process.
        /// </summary>
        void OnCloseProcess(object sender, EventArgs e)
        {
            // Manage Double Click
            CommonHelper.ManageDoubleClick(async () => { await viewModel.process.CloseProcess(); });
        }

        void OnBackButtonPressed(object sender, EventArgs e)
        {
            // Manage Double Click
            CommonHelper.ManageDoubleClick(() =>
            {
                // Steps the process back, passing this step's TAG.
                viewModel.process.Previous(InputSelectionStepViewModel.TAG);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button goes through the same guarded handler as the on-screen one.
            OnBackButtonPressed(null, null);
            // Returning true stops the default page pop, so only the process decides where back
            // leads.
            return true;
        }
    }
}
