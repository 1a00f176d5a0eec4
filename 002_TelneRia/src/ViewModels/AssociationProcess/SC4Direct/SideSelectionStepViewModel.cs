/*
 * Drives the side-selection step of device association. The constructor starts a chain of API
 * calls that fetches the device configuration, the equipment it references, the device models, the
 * configuration backbone and the alarm types into a fresh SideSelectionStepResult. A not-found
 * configuration skips the equipment step, and any other failure stops the chain with a translated
 * generic error. Once alarm types arrive, the configured inputs on the first device side are
 * counted to fill the summary text and show the Next button. Tapping side A hands the result to a
 * new InputSelectionStepViewModel and opens its page; side B only shows an alert.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.AssociationProcess.DeviceStep.SC4.SideSelection;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess.SC4Direct
{
    public class SideSelectionStepViewModel : BaseViewModel, IResultHandler<SideSelectionStepResult>
    {
        public static String TAG = nameof(SideSelectionStepViewModel);

        public AssociationProcessViewModel Process { get; set; }
        public SideSelectionStepResult Result { get; set; }

        public InputSelectionStepViewModel InputSelectionStepViewModel { get; set; }

        public Command OnTapSideBCommand { get; set; }
        public Command OnTapSideACommand { get; set; }
        public TelemetryDevice Device { get; set; }

        public bool IsClickEnabled { get; set; } = true;

        public bool buttonNextVisible = false;

        public String configuredInputs;

        public bool hasError = false;

        public bool refreshing = false;
        public String error = String.Empty;

        /// <summary>
        /// LoadConfigurationData is started without an await, so the constructor returns while
        /// loading runs; IsRefreshing and Error report its progress.
        /// </summary>
        public SideSelectionStepViewModel(AssociationProcessViewModel process, TelemetryDevice telemetryDevice) : base()
        {
            this.Process = process;
            OnTapSideBCommand = new Command(OnTapSideB);
            OnTapSideACommand = new Command(OnTapSideA);
            this.Device = telemetryDevice;
            LoadConfigurationData();
        }

        public bool ButtonNextVisible {
            get => buttonNextVisible;
            set => SetValue(ref buttonNextVisible, value);
        }

        public String ConfiguredInputText {
            get => configuredInputs;
            set => SetValue(ref configuredInputs, value);
        }

        public String Error {
            get => error;
            set {
                SetValue(ref error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// An empty string counts as no error, so setting Error to null or "" clears it.
        /// </summary>
        public bool HasError => !String.IsNullOrEmpty(error);

        public bool IsRefreshing {
            get => refreshing;
            set => SetValue(ref refreshing, value);
        }

        public SideSelectionStepResult GetResult()
        {
            return Result;
        }

        /// <summary>
        /// The next step's view model is built from Process, not from result; result is only stored
        /// here before navigating.
        /// </summary>
        public async System.Threading.Tasks.Task SetResult(SideSelectionStepResult result)
        {
            this.Result = result;

            InputSelectionStepViewModel = new InputSelectionStepViewModel(this.Process);

            await App.NavigationService.NavigateAsync(new InputSelectionStepPage(InputSelectionStepViewModel), true);
        }

        /// <summary>
        /// Each call replaces Result, so a reload starts from empty lists. On the success path
        /// IsRefreshing is cleared by the later steps in the chain, not here.
        /// </summary>
        public async System.Threading.Tasks.Task LoadConfigurationData()
        {
            this.Result = new SideSelectionStepResult();

            Error = null;
            IsRefreshing = true;

            var response = await ApiRepository.GetDeviceConfiguration(this.Device.Core.guid);
            var configuration = response.Response;

            if (configuration != null)
            {
                this.Result.DevConfiguration = configuration;
                await LoadAssociatedEquipment(this.Result);
            }
            else if (response.Error.isNotFound())
            {
                await LoadDeviceModels(this.Result);
            }
            else
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fetches each distinct targetEquipmentGuid once, with HasEquipmentData skipping repeats.
        /// The first failed fetch sets Error and stops the loop, and the HasError check then keeps
        /// the chain from going on.
        /// </summary>
        public async System.Threading.Tasks.Task LoadAssociatedEquipment(SideSelectionStepResult result)
        {
            Error = null;
            IsRefreshing = true;

            foreach (var dataSource in result.DevConfiguration.dataConfiguration)
            {
                if (dataSource.targetEquipmentGuid != null
                    && !result.HasEquipmentData(dataSource.targetEquipmentGuid))
                {
                    var responseEquipment = await ApiRepository.GetEquipment(dataSource.targetEquipmentGuid);
                    var equipmentData = responseEquipment.Response;
                    if (equipmentData != null)
                    {
                        result.AssociatedEquipment.Add(equipmentData);
                    }
                    else
                    {
                        Error = TranslationHelper.Translate("generic_error");
                        IsRefreshing = false;
                        break;
                    }
                }
            }

            if (!HasError)
            {
                await LoadDeviceModels(result);
            }
        }

        public async System.Threading.Tasks.Task LoadDeviceModels(SideSelectionStepResult result)
        {
            Error = null;
            IsRefreshing = true;

            var response = await ApiRepository.GetDeviceModels();
            var deviceModels = response.Response;

            if (deviceModels != null)
            {
                result.DeviceModels = deviceModels;

                await LoadConfigurationBackboneData(result);
            }
            else
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
        }

        public async System.Threading.Tasks.Task LoadConfigurationBackboneData(SideSelectionStepResult result)
        {
            Error = null;
            IsRefreshing = true;

            var response = await ApiRepository.GetDeviceConfigurationBackbone(this.Device.Core.guid);
            var configurationBackbone = response.Response;

            if (configurationBackbone != null)
            {
                result.DevConfigurationBackbone = configurationBackbone;

                await LoadAlarmTypes(result);
            }
            else
            {
                Error = TranslationHelper.Translate("generic_error");
            }
            // Runs after LoadAlarmTypes returns as well as after a failure, so the spinner stops
            // in both cases.
            IsRefreshing = false;
        }

        private async System.Threading.Tasks.Task LoadAlarmTypes(SideSelectionStepResult result)
        {
            Error = null;
            IsRefreshing = true;

            var response = await ApiRepository.GetAlarmTypes();
            var alarmTypes = response.Response;

            if (alarmTypes != null)
            {
                result.AlarmTypes = alarmTypes;

                BuildConfiguredInputText();
            }
            else
            {
                Error = TranslationHelper.Translate("generic_error");
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// Only the first device side is examined. A data source counts as configured when
        /// DevConfiguration has an entry for its guid, and on the not-found path the count stays 0.
        /// For example, 2 of 3 configured fills the label with 2 and 3 and shows Next. A side with
        /// no data sources leaves the text and button unchanged.
        /// </summary>
        void BuildConfiguredInputText()
        {
            int configured = 0;
            DeviceSide deviceSide = GetResult().DevConfigurationBackbone.deviceStructure.deviceSides[0];;

            if (GetResult().DevConfiguration != null)
            {
                foreach (var dataSourceGuid in deviceSide.dataSources)
                {
                    if (GetResult().DevConfiguration.GetDataConfiguration(dataSourceGuid) != null)
                    {
                        configured++;
                    }
                }
            }

            if (deviceSide.dataSources.Count > 0)
            {
                String isConfigured = string.Format(TranslationHelper.Translate("inputs_configured_label"), configured, deviceSide.dataSources.Count);

                String isConfiguredText = TranslationHelper.Translate("generic_side") + " " + deviceSide.name + ": ";

                ConfiguredInputText = isConfiguredText + isConfigured;

                ButtonNextVisible = configured > 0;
            }
        }

        public void OnTapSideB()
        {
            // The side name is fixed here, and the alert is shown without being awaited.
            String sideName = "Side B";
            App.NavigationService.GetCurrentPage()
                .DisplayAlert(string.Format(TranslationHelper.Translate("side_configuration_no_input_output"), sideName),
                    string.Format(TranslationHelper.Translate("side_configuration_nothing_to_configure_on_this_side"), sideName),
                    TranslationHelper.Translate("generic_ok").ToInvarianTitleCase());
        }

        /// <summary>
        /// Being async void, the command ignores taps while loading, after an error, or while an
        /// earlier tap is still navigating. IsClickEnabled blocks double taps during the await.
        /// </summary>
        public async void OnTapSideA()
        {
            if (IsRefreshing || HasError || !IsClickEnabled)
            {
                return;
            }
            IsClickEnabled = false;
            await SetResult(this.Result);
            IsClickEnabled = true;
        }
    }
}
