/*
 * Runs the HACCP step of the association process. On construction it loads content types through
 * the base class and selects the first one. When both an equipment and a diagnostic type are
 * known, it also fetches the saved HACCP configuration and copies its product category and
 * temperature limits into the form. The busy flag and the error text are not on this class but on
 * the input configuration step, reached through Process, so that step's spinner covers the load
 * and the delete. DeleteHaccpConfiguration clears ExistingConfiguration only when the server call
 * succeeds, which makes HasValuesChanged report true from then on.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class HaccpStepViewModel : HaccpConfigurationViewModel
    {
        public HaccpStepViewModel(AssociationProcessViewModel process, Equipment equipment, DiagnosticType diagnosticType) : base(equipment, diagnosticType)
        {
            UnitOfMeasure = AppSettingsHelper.TemperatureUnitOfMeasureText;
            Process = process;
            // Init is async void, so it runs synchronously up to its first await and the
            // constructor returns while the rest is still pending. Process must be assigned before
            // this call because Init reads it at once.
            Init();
        }

        public AssociationProcessViewModel Process { get; set; }

        public JSONHaccpConfiguration ExistingConfiguration { get; set; }

        #region Bindable Properties

        public string haccpDescription;
        public string HaccpDescription
        {
            get => this.haccpDescription;
            set
            {
                this.haccpDescription = value;
                this.OnPropertyChanged("HaccpDescription");
            }
        }

        public bool isSwitchEnabled;
        public bool IsSwitchEnabled
        {
            get => this.isSwitchEnabled;
            set
            {
                this.isSwitchEnabled = value;
                OnPropertyChanged("IsSwitchEnabled");
                // Any assignment goes through SetHaccp, so setting the value from code, as
                // SetExistingJsonConfiguration does, takes the same path as a user toggle.
                this.SetHaccp(value);
            }
        }

        #endregion Bindable Properties

        private async void Init()
        {
            this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel.InputConfigurationStepViewModel.IsRefreshing = true;
            // The callback given to FetchContentType only writes the translated generic error onto
            // the input configuration step.
            await this.FetchContentType(new Callback(() =>
            {
                this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel
                    .InputConfigurationStepViewModel.Error = "generic_error".Translate();
            }));
            // Index 0 is selected whatever the fetch returned. A saved configuration loaded just
            // after this may move the selection to its own category.
            this.ContentTypesSelectedIndex = 0;

            // A saved configuration is keyed by the equipment's core guid plus the diagnostic type
            // guid, so the lookup is skipped unless both are set.
            if (this.Equipment != null && this.DiagnosticType != null)
            {
                await this.GetExistingHaccpConfiguration();
            }
            this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel.InputConfigurationStepViewModel.IsRefreshing = false;
        }

        private async Task GetExistingHaccpConfiguration()
        {
            var result = await ApiRepository.GetSingleHaccpConfiguration(this.Equipment.core.guid, this.DiagnosticType.guid);
            // A null Response leaves the form at its defaults, and no error is shown for it.
            if (result.Response != null)
            {
                this.SetExistingJsonConfiguration(result.Response);
            }
        }

        public void SetExistingJsonConfiguration(JSONHaccpConfiguration conf)
        {
            this.ExistingConfiguration = conf;
            // The loop has no break, so if several content types share the guid, the last match
            // wins. If none matches, the index stays where it was, which is 0 when called from
            // Init.
            foreach (EquipmentContentType item in this.ContentTypes)
            {
                if (item.guid.Equals(conf.productCategory.guid))
                {
                    this.ContentTypesSelectedIndex = this.ContentTypes.IndexOf(item);
                }
            }

            // Saved limits are in Celsius and are converted to the user's unit here, so MinTemp
            // and MaxTemp hold display values, just as HasValuesChanged expects.
            this.MaxTemp = AppSettingsHelper.GetTemperatureValueFromCelsius(conf.maxTemperature);
            this.MinTemp = AppSettingsHelper.GetTemperatureValueFromCelsius(conf.minTemperature);
            this.IsSwitchEnabled = true;
        }

        internal async void DeleteHaccpConfiguration()
        {
            this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel
                .InputConfigurationStepViewModel.Error = null;
            this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel
                .InputConfigurationStepViewModel.IsRefreshing = true;
            // Expects both Equipment and DiagnosticType to be set, since their guids form the key
            // of the delete request.
            var res = await ApiRepository.DeleteSingleHaccpConfiguration(this.Equipment.core.guid, this.DiagnosticType.guid);
            if (res.Error != null)
            {
                this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel
                    .InputConfigurationStepViewModel.Error = "generic_error".Translate();
            }
            else
            {
                // With no saved configuration, HasValuesChanged returns true, so later values
                // count as new.
                this.ExistingConfiguration = null;
            }
            this.Process.SideSelectionStepViewModel.InputSelectionStepViewModel
                .InputConfigurationStepViewModel.IsRefreshing = false;
        }

        private void SetHaccp(bool value)
        {
            if (value)
            {
                this.ExpandHaccp();
            }
            else
            {
                this.CompressedHaccp();
            }
        }

        private void CompressedHaccp()
        {
        }

        private void ExpandHaccp()
        {
        }

        /// <summary>
        /// True when nothing is saved yet, or when either limit differs from the saved one. The
        /// saved values are converted to the user's unit before being compared with MinTemp and
        /// MaxTemp, which hold the converted display values.
        /// </summary>
        public bool HasValuesChanged()
        {
            return ExistingConfiguration == null
                || AppSettingsHelper.GetTemperatureValueFromCelsius(this.ExistingConfiguration.maxTemperature) != this.MaxTemp
                || AppSettingsHelper.GetTemperatureValueFromCelsius(this.ExistingConfiguration.minTemperature) != this.MinTemp;
        }
    }
}
