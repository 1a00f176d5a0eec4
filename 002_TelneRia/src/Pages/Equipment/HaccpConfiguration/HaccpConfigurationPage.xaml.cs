/*
 * A Xamarin.Forms page for editing an equipment's HACCP temperature configuration. It loads
 * content types and defrost options through the view model, which is also the binding context.
 * When a saved configuration is passed in, its category and thresholds are preselected. It keeps
 * the min/max entries and the scroll bar in step and checks them as the user edits. On save it
 * converts the values back to Celsius, sends them, returns to the previous page and then runs the
 * optional callback.
 */
using Telneria.Converters;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpConfigurationPage : ContentPage
    {
        /// <summary>
        /// When null, the page sets up a new configuration and the first content type is selected.
        /// </summary>
        private readonly JSONHaccpConfiguration _configuration;
        private readonly HaccpConfigurationViewModel _model;
        /// <summary>
        /// Runs only after a successful send, once back navigation has finished; the back button
        /// never calls it.
        /// </summary>
        private readonly Callback _onPoppingCallback;

        public HaccpConfigurationPage(HaccpConfigurationViewModel model, JSONHaccpConfiguration configuration = null, Callback onPoppingCallback = null)
        {
            _model = model;
            _onPoppingCallback = onPoppingCallback;
            _configuration = configuration;
            BindingContext = _model;

            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        protected async override void OnAppearing()
        {
            _model.SetLoading();

            SetUpLabels();
            await SetUpContentTypes();
            await SetUpDefrost();

            // Validation runs both when a value changes and when an entry gains focus.
            MaxTempEntry.ValueChanged += OnTyped;
            MinTempEntry.ValueChanged += OnTyped;
            MinTempEntry.Focused += OnTyped;
            MaxTempEntry.Focused += OnTyped;
            await System.Threading.Tasks.Task.Delay(600);

            // The loading state ends 600 ms after the handlers are attached, and the scroll bar is
            // centred 900 ms after that.
            _model.SetSuccess();
            await System.Threading.Tasks.Task.Delay(900);
            ScrollBar.GoToMid();
        }

        private void SetUpLabels()
        {
            // The translated format string receives two arguments: the diagnostic type name, then
            // the equipment core name.
            SubTitle.Text = string.Format(TranslationHelper.Translate("fragment_task_haccp_configuration_subtitle"), _model.DiagnosticType.name, _model.Equipment.core.name);
            TresholdsLabel.Text = TresholdsLabel.Text.ToUpperInvariant();
            DefrostLabel.Text = DefrostLabel.Text.ToUpperInvariant();
        }

        private async System.Threading.Tasks.Task SetUpContentTypes()
        {
            // If the fetch fails, OnError puts the model in its error state, and the
            // null-conditional call below leaves the picker empty.
            await _model.FetchContentType(new Callback(OnError));

            ContentTypePicker.Items.Clear();
            _model.ContentTypes?.ForEach(ct => { ContentTypePicker.Items.Add(ct.name); });

            if (_configuration != null)
            {
                // The saved category is missing when the fetch failed or the model no longer
                // offers it; the form then keeps its defaults.
                var ct = _model.ContentTypes.FirstOrDefault(ct => ct.guid.Equals(_configuration.productCategory.guid));
                if (ct == null)
                {
                    return;
                }
                // The index matches the picker because its items were added in the same order as
                // ContentTypes.
                _model.SelectedContentTypeIndex = _model.ContentTypes.IndexOf(ct);

                await System.Threading.Tasks.Task.Delay(800);
                
                // The saved thresholds are applied after the delay, so they replace any category
                // defaults that OnContentTypeSelected set for this index.
                Device.BeginInvokeOnMainThread(() => {
                    SetMinAndMax(_configuration.minTemperature, _configuration.maxTemperature);
                });
            }
            else
            {
                _model.SelectedContentTypeIndex = 0;
            }
        }

        private async System.Threading.Tasks.Task SetUpDefrost()
        {
            List<HaccpConfigurationViewModel.DefrostPickerData> pickerItems = await _model.FetchDefrostData();
            if (pickerItems != null)
            {
                _model.DefrostPickerValues.Clear();
                _model.DefrostPickerValues.AddRange(pickerItems);
                // With zero or one option, index 0 is chosen and the picker is not made visible.
                // With more options, the picker is shown and nothing is preselected.
                if (pickerItems.Count <= 1)
                {
                    _model.DefrostPickerIndex = 0;
                }
                else
                {
                    _model.DefrostVisible = true;
                }
            }
        }

        private void OnError()
        {
            _model.SetError();
        }

        private void SetMinAndMax(double min, double max)
        {
            // Inputs are in Celsius. They are converted to the user's unit and rounded to two
            // decimals, so 3.14159 becomes 3.14, and each result goes to both the scroll bar and
            // the model.
            ScrollBar.Max = _model.MaxTemp = System.Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(max), 2);
            ScrollBar.Min = _model.MinTemp = System.Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(min), 2);
        }

        // Event Handlers
        private void OnContentTypeSelected(object sender, EventArgs eventArgs)
        {
            var selectedIndex = (sender as Picker).SelectedIndex;
            // This guards against SelectedIndex -1 (no selection) and against an index past the
            // end of the list.
            if (_model.ContentTypes != null && selectedIndex >= 0 && selectedIndex < _model.ContentTypes?.Count)
            {
                var content_type = _model.ContentTypes?[selectedIndex];
                SetMinAndMax(content_type.minTemperature, content_type.maxTemperature);
            }
        }

        private void OnSavedButtonClicked(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // BoundsWarn is kept current by OnTyped, and while it is set, saving only shakes
                // the entries.
                if (_model.BoundsWarn)
                {
                    AnimationHelper.AppleBounce(EntriesLayout, this);
                }
                else
                {
                    // If either entry is empty, the tap does nothing.
                    if(MinTempEntry.Value != null && MaxTempEntry.Value != null)
                    {
                        _model.SetLoading();
                        SavingLabel.IsVisible = true;
                        // The model temperatures are in the user's unit, so they are converted
                        // back to Celsius and rounded to two decimals before sending. The defrost
                        // GUID is null when no defrost option is selected.
                        _model.SendConfiguration(
                            System.Math.Round(
                                (double)TemperatureConverter.ConvertTemperatureForUser(_model.MinTemp, AppSettingsHelper.IsCelsiusOn ? "CELSIUS" : "FAHRENHEIT", "CELSIUS"),
                                2),
                            System.Math.Round(
                                (double)TemperatureConverter.ConvertTemperatureForUser(_model.MaxTemp, AppSettingsHelper.IsCelsiusOn ? "CELSIUS" : "FAHRENHEIT", "CELSIUS"),
                                2),
                            _model.SelectedContentType,
                            new Callback(OnConfigurationSent),
                            new Callback(OnError),
                            _model.GetSelectedDefrostDiagnosticType()?.guid);
                    }
                }
            });
        }

        private void OnBackButtonClicked(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.GoBack(1, true);
            });
        }

        private async void OnConfigurationSent()
        {
            // A one-second pause comes before popping, and the callback is invoked only after the
            // navigation task completes.
            await System.Threading.Tasks.Task.Delay(1000);
            await App.NavigationService.GoBack(1, true);
            _onPoppingCallback?.Invoke();
        }

        private void OnTyped(object sender, EventArgs args)
        {
            // Equal min and max pass this check; only an empty entry or a max below the min turns
            // the save button red.
            if (MinTempEntry.Value == null || MaxTempEntry.Value == null || _model.MaxTemp < _model.MinTemp)
            {
                AnimationHelper.AppleBounce(EntriesLayout, this);
                _model.BoundsWarn = true;
                SaveButton.BackgroundColor = (Color)Application.Current.Resources["Red1"];
            }
            else
            {
                // The scroll bar follows the entries only while the bounds are valid.
                ScrollBar.Max = _model.MaxTemp;
                ScrollBar.Min = _model.MinTemp;
                _model.BoundsWarn = false;
                SaveButton.BackgroundColor = (Color)Application.Current.Resources["DorreviaGrey"];
            }
        }
    }
}
