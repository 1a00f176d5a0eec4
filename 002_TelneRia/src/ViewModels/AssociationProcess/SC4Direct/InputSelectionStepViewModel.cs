using System;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels.AssociationProcess.SC4Direct
{
    /// <summary>
    /// Input selection of an SC4 Direct side: lists configured and free inputs (the page draws
    /// them), remembers the input picked for configuration and disconnects configured ones.
    /// </summary>
    public class InputSelectionStepViewModel : BaseViewModel, IResultHandler<InputSelectionStepResult>
    {
        public static string TAG = nameof(InputSelectionStepViewModel);

        private Action uiNotifier;
        private InputSelectionStepResult result;
        private string _description1;
        private string _description2;
        private bool _isRefreshing;
        private bool _buttonNextVisible;

        public InputSelectionStepViewModel(AssociationProcessViewModel process)
        {
            this.process = process;
            ButtonNextVisible = process.SideSelectionStepViewModel?.ButtonNextVisible ?? false;
        }

        public AssociationProcessViewModel process { get; set; }

        public InputConfigurationStepViewModel InputConfigurationStepViewModel { get; set; }

        public bool IsClickEnabled { get; set; } = true;

        public string Description1
        {
            get => _description1;
            set => SetValue(ref _description1, value);
        }

        public string Description2
        {
            get => _description2;
            set => SetValue(ref _description2, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        /// <summary>
        /// Shown once at least one input of the side is configured.
        /// </summary>
        public bool ButtonNextVisible
        {
            get => _buttonNextVisible;
            set => SetValue(ref _buttonNextVisible, value);
        }

        /// <summary>
        /// The page's redraw, run after the configuration is reloaded.
        /// </summary>
        public void SetUINotifier(Action notifier)
        {
            uiNotifier = notifier;
        }

        public InputSelectionStepResult GetResult() => result;

        /// <summary>
        /// Remembers the input to configure; the page opens the configuration step itself.
        /// </summary>
        public Task SetResult(InputSelectionStepResult result)
        {
            this.result = result;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reloads the device configuration through the side selection step and redraws the inputs.
        /// </summary>
        public async Task UpdateConfiguration()
        {
            IsRefreshing = true;
            var sideSelection = process.SideSelectionStepViewModel;
            await sideSelection.LoadConfigurationData();

            if (!sideSelection.HasError && sideSelection.GetResult().DevConfigurationBackbone != null)
            {
                ButtonNextVisible = sideSelection.ButtonNextVisible;
                uiNotifier?.Invoke();
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// Removes the configuration of the input (the peripheral is disconnected) and redraws.
        /// </summary>
        public async Task DeleteConfiguration(string dataSourceGuid)
        {
            IsRefreshing = true;
            string deviceGuid = process.DeviceStepViewModel.GetResult().Core.guid;
            var response = await ApiRepository.GenericDelete<object>(
                UriGenerator.GetDevicesConfigurationUrl(deviceGuid, dataSourceGuid, false));

            if (response.Error != null)
            {
                IsRefreshing = false;
                await App.NavigationService.GetCurrentPage().DisplayAlert(
                    TranslationHelper.Translate("generic_error"), string.Empty,
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
                return;
            }

            await UpdateConfiguration();
        }
    }
}
