/*
 * Configures one input of an SC4 Direct device: Load fills three pickers (data acquisition,
 * equipment, diagnostic type) from the side selection step's backbone and the device step's
 * installations, and preselects what the input already has. Changing the acquisition or the
 * equipment reloads the diagnostics, and each diagnostic choice decides whether a
 * HaccpStepViewModel is offered. CreateConfiguration PUTs the configuration, then saves or deletes
 * the HACCP limits, and only then goes back one page. New equipment is made through the nested
 * EquipmentCreation process, which hands the result to OnEquipmentCreated. The _loaded and
 * IsRefreshing flags are shared by all of this and keep the change handlers quiet while a load or
 * a save is running.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.AssociationProcess.EquipmentStep;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess.SC4Direct
{
    /// <summary>
    /// Configuration of one SC4 Direct input: the peripheral connected to it, the equipment it
    /// monitors, what it measures (a diagnostic type or a custom name) and, for a temperature that
    /// supports it, the HACCP limits.
    /// </summary>
    public class InputConfigurationStepViewModel : BaseViewModel
    {
        public static string TAG = nameof(InputConfigurationStepViewModel);

        private bool _isRefreshing;
        private string _error;
        private string _description1;
        private string _description3;
        /// <summary>
        /// The three selection indexes use -1 for "nothing selected"; the Selected* properties turn
        /// -1, or any index past the end of a collection, into null.
        /// </summary>
        private int _dataAcquisitionSelectedIndex = -1;
        private int _equipmentSelectedIndex = -1;
        private int _diagnosticsSelectedIndex = -1;
        private string _customDiagnosticName;
        private string _customDiagnosticNameError;
        private HaccpStepViewModel _haccpStepViewModel;
        /// <summary>
        /// Makes Load run once. It is set at the start of Load, so a second call made while the
        /// first is still awaiting also returns at once.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Precondition: the input selection and side selection steps already hold results, and the
        /// side's backbone has at least one device side, because Description3 reads deviceSides[0].
        /// </summary>
        public InputConfigurationStepViewModel(AssociationProcessViewModel process)
        {
            this.process = process;
            Input = process.SideSelectionStepViewModel.InputSelectionStepViewModel.GetResult();
            DataAcquisitionCollection = new ObservableCollection<KeyValuePair<string, DataAcquisition>>();
            EquipmentCollection = new ObservableCollection<KeyValuePair<string, Equipment>>();
            DiagnosticsCollection = new ObservableCollection<KeyValuePair<string, DiagnosticType>>();
            OnAddEquipmentCommand = new Command(async () => await AddEquipment());
            CreateConfigurationCommand = new Command(async () => await CreateConfiguration());

            // For example, name "Probe 1" with typeName "NTC" gives "Probe 1 - NTC"; an empty or
            // null typeName gives just "Probe 1".
            Description1 = Input.DataSource.name + (string.IsNullOrEmpty(Input.DataSource.typeName) ? string.Empty : " - " + Input.DataSource.typeName);
            Description3 = SideResult.DevConfigurationBackbone.deviceStructure.deviceSides[0].name + " - " + Input.DataSource.name;
        }

        public AssociationProcessViewModel process { get; }

        /// <summary>
        /// The input being configured, as the input selection step chose it.
        /// </summary>
        public InputSelectionStepResult Input { get; }

        /// <summary>
        /// Read again on every access, so it always reflects the side selection step's current
        /// result rather than a copy taken at construction.
        /// </summary>
        private SideSelectionStepResult SideResult => process.SideSelectionStepViewModel.GetResult();

        public Command OnAddEquipmentCommand { get; }

        public Command CreateConfigurationCommand { get; }

        public ObservableCollection<KeyValuePair<string, DataAcquisition>> DataAcquisitionCollection { get; }

        public ObservableCollection<KeyValuePair<string, Equipment>> EquipmentCollection { get; }

        /// <summary>
        /// What the input can measure; an entry with a null value stands for a custom name.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, DiagnosticType>> DiagnosticsCollection { get; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                // The save button is hidden while loading or saving, so its visibility is
                // re-raised with every change of this flag.
                SetValue(ref _isRefreshing, value);
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_error);

        public string Description1
        {
            get => _description1;
            set => SetValue(ref _description1, value);
        }

        /// <summary>
        /// Where the connector of the input is.
        /// </summary>
        public string Description3
        {
            get => _description3;
            set => SetValue(ref _description3, value);
        }

        public int DataAcquisitionCollectionSelectedIndex
        {
            get => _dataAcquisitionSelectedIndex;
            set => SetValue(ref _dataAcquisitionSelectedIndex, value);
        }

        public int EquipmentCollectionSelectedIndex
        {
            get => _equipmentSelectedIndex;
            set
            {
                SetValue(ref _equipmentSelectedIndex, value);
                // Save needs a selected equipment, so its visibility depends on this index.
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        public int DiagnosticsCollectionSelectedIndex
        {
            get => _diagnosticsSelectedIndex;
            set
            {
                SetValue(ref _diagnosticsSelectedIndex, value);
                // Only the custom entry (null value) shows the name field, so both dependents are
                // re-raised here.
                OnPropertyChanged(nameof(IsCustomDiagnosticNameVisible));
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        /// <summary>
        /// With no equipment to choose from, the page offers to create one.
        /// </summary>
        public bool IsAddEquipmentButtonVisible => EquipmentCollection.Count == 0;

        public string CustomDiagnosticName
        {
            get => _customDiagnosticName;
            set => SetValue(ref _customDiagnosticName, value);
        }

        /// <summary>
        /// True only when the selected entry is the null-valued one, which LoadDiagnostics always
        /// appends as the last entry.
        /// </summary>
        public bool IsCustomDiagnosticNameVisible =>
            DiagnosticsCollectionSelectedIndex >= 0 && DiagnosticsCollectionSelectedIndex < DiagnosticsCollection.Count &&
            DiagnosticsCollection[DiagnosticsCollectionSelectedIndex].Value == null;

        public string CustomDiagnosticNameError
        {
            get => _customDiagnosticNameError;
            set
            {
                SetValue(ref _customDiagnosticNameError, value);
                OnPropertyChanged(nameof(HasCustomDiagnosticNameError));
            }
        }

        public bool HasCustomDiagnosticNameError => !string.IsNullOrEmpty(_customDiagnosticNameError);

        /// <summary>
        /// HACCP limits of the chosen equipment and diagnostic; null when the diagnostic has none.
        /// </summary>
        public HaccpStepViewModel HaccpStepViewModel
        {
            get => _haccpStepViewModel;
            set
            {
                // Detaching first means a discarded HACCP model no longer re-raises BoundsWarn for
                // this view model; the new one is attached so edits to its limits re-evaluate
                // BoundsWarn.
                if (_haccpStepViewModel != null)
                {
                    _haccpStepViewModel.PropertyChanged -= OnHaccpChanged;
                }

                SetValue(ref _haccpStepViewModel, value);
                if (value != null)
                {
                    value.PropertyChanged += OnHaccpChanged;
                }

                OnPropertyChanged(nameof(IsHaccpVisible));
                OnPropertyChanged(nameof(BoundsWarn));
            }
        }

        public bool IsHaccpVisible => HaccpStepViewModel != null;

        /// <summary>
        /// The HACCP minimum is not below the maximum.
        /// </summary>
        public bool BoundsWarn => HaccpStepViewModel != null && HaccpStepViewModel.IsSwitchEnabled &&
                                  HaccpStepViewModel.MinTemp >= HaccpStepViewModel.MaxTemp;

        /// <summary>
        /// LoadDiagnostics always selects an index of 0 or more because the custom entry is always
        /// present, so in practice this waits on loading and on an equipment.
        /// </summary>
        public bool IsSaveButtonVisible => !IsRefreshing && SelectedEquipment != null && DiagnosticsCollectionSelectedIndex >= 0;

        public DataAcquisition SelectedDataAcquisition =>
            DataAcquisitionCollectionSelectedIndex >= 0 && DataAcquisitionCollectionSelectedIndex < DataAcquisitionCollection.Count
                ? DataAcquisitionCollection[DataAcquisitionCollectionSelectedIndex].Value
                : null;

        public Equipment SelectedEquipment =>
            EquipmentCollectionSelectedIndex >= 0 && EquipmentCollectionSelectedIndex < EquipmentCollection.Count
                ? EquipmentCollection[EquipmentCollectionSelectedIndex].Value
                : null;

        /// <summary>
        /// Also null when the custom entry is selected, because that entry's value is null;
        /// CreateConfiguration relies on this to send the custom name instead.
        /// </summary>
        public DiagnosticType SelectedDiagnosticType =>
            DiagnosticsCollectionSelectedIndex >= 0 && DiagnosticsCollectionSelectedIndex < DiagnosticsCollection.Count
                ? DiagnosticsCollection[DiagnosticsCollectionSelectedIndex].Value
                : null;

        private void OnHaccpChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change of the HACCP model (min, max, switch) re-raises BoundsWarn,
            // since that flag reads those values.
            OnPropertyChanged(nameof(BoundsWarn));
        }

        /// <summary>
        /// Fills the pickers once, with the input's current configuration selected.
        /// </summary>
        public async Task Load()
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            IsRefreshing = true;
            // IsRefreshing stays true until the end, so OnDataAcquisitionChanged,
            // OnEquipmentChanged and OnDiagnosticChanged do nothing while the indexes below are
            // set.
            Error = null;

            var backbone = SideResult.DevConfigurationBackbone;
            // The current configuration of this data source on the side, or null when the side has
            // none yet or none for this source.
            var existing = SideResult.DevConfiguration?.GetDataConfiguration(Input.DataSource.guid);

            List<string> acquisitionGuids = null;
            // sourceAcquisitions maps a source guid to the acquisitions it allows. When the map is
            // null or has no entry for this source, acquisitionGuids stays null and every
            // acquisition is listed.
            backbone.sourceAcquisitions?.TryGetValue(Input.DataSource.guid, out acquisitionGuids);
            foreach (var acquisition in backbone.dataAcquisitions ?? new List<DataAcquisition>())
            {
                if (acquisitionGuids != null && !acquisitionGuids.Contains(acquisition.guid))
                {
                    continue;
                }

                // The label is the device model's name, falling back to the acquisition guid when
                // the model is not found.
                string name = SideResult.GetDeviceModel(acquisition.deviceModelGuid)?.name ?? acquisition.guid;
                DataAcquisitionCollection.Add(new KeyValuePair<string, DataAcquisition>(name, acquisition));
            }

            string acquisitionGuid = existing?.dataAcquisitions?.guid ?? Input.DataSource.defaultDataAcquisitionGuid;
            int acquisitionIndex = DataAcquisitionCollection.ToList().FindIndex(a => a.Value.guid == acquisitionGuid);
            // Preference order: the existing configuration's acquisition, then the source's
            // default, then the first entry, then -1. For example, with [A, B] and an existing B
            // the index is 1; with neither found it is 0; with an empty list it is -1.
            DataAcquisitionCollectionSelectedIndex = acquisitionIndex >= 0 ? acquisitionIndex : (DataAcquisitionCollection.Count > 0 ? 0 : -1);

            // The equipment already on the device's inputs and those the device is installed in.
            var equipment = new List<Equipment>(SideResult.AssociatedEquipment);
            // Installations with no equipment, with a dummy model, or with equipment already
            // listed are skipped. Each remaining one costs a request, and a failed fetch just
            // leaves that equipment out.
            foreach (var installation in process.DeviceStepViewModel.GetResult().DeviceInstallations ?? new List<Models.Api.DeviceModels.TelemetryDeviceInstallation>())
            {
                if (installation.equipment != null && !installation.equipment.model.dummy &&
                    equipment.All(e => e.core.guid != installation.equipment.guid))
                {
                    var response = await ApiRepository.GetEquipment(installation.equipment.guid);
                    if (response.Response != null)
                    {
                        equipment.Add(response.Response);
                    }
                }
            }

            foreach (var item in equipment)
            {
                EquipmentCollection.Add(new KeyValuePair<string, Equipment>(item.core.BaseDisplayName, item));
            }

            OnPropertyChanged(nameof(IsAddEquipmentButtonVisible));
            // The input's own equipment wins over the target of the existing configuration; when
            // neither is in the list the first entry is taken.
            string equipmentGuid = Input.Equipment?.core.guid ?? existing?.targetEquipmentGuid;
            int equipmentIndex = EquipmentCollection.ToList().FindIndex(e => e.Value.core.guid == equipmentGuid);
            EquipmentCollectionSelectedIndex = equipmentIndex >= 0 ? equipmentIndex : (EquipmentCollection.Count > 0 ? 0 : -1);

            // Awaited before IsRefreshing is cleared, so the diagnostics and HACCP state match the
            // selections above.
            await LoadDiagnostics();
            IsRefreshing = false;
        }

        /// <summary>
        /// The diagnostics the chosen equipment can take from the chosen peripheral, plus a custom
        /// name.
        /// </summary>
        public async Task LoadDiagnostics()
        {
            // Cleared before the request, so while the request runs the diagnostic index can point
            // past the end and SelectedDiagnosticType reads null.
            DiagnosticsCollection.Clear();
            var equipment = SelectedEquipment;
            var acquisition = SelectedDataAcquisition;
            var candidates = new List<DiagnosticType>();

            if (equipment != null)
            {
                var response = await ApiRepository.GetEquipmentDiagnosticTypes(equipment.core.guid, null);
                if (response.Response?.list != null)
                {
                    // With no source diagnostic type on the acquisition every type passes.
                    // Otherwise a type is kept when its own guid, or the guid of its source
                    // diagnostic type, equals the acquisition's.
                    candidates.AddRange(response.Response.list.Where(d => acquisition?.sourceDiagnosticType == null ||
                        d.guid == acquisition.sourceDiagnosticType ||
                        d.sourceDiagnosticType?.guid == acquisition.sourceDiagnosticType));
                }
                else if (response.Error != null)
                {
                    // Only a response with an error sets the message; a response with neither a
                    // list nor an error just leaves no candidates.
                    Error = TranslationHelper.Translate("generic_error");
                }
            }

            var defaultType = Input.DiagnosticType ?? Input.DataSource.defaultDiagnosticType;
            // The input's current or default diagnostic is put first when the equipment did not
            // return it, so it stays selectable.
            if (defaultType != null && candidates.All(d => d.guid != defaultType.guid))
            {
                candidates.Insert(0, defaultType);
            }

            foreach (var diagnostic in candidates)
            {
                DiagnosticsCollection.Add(new KeyValuePair<string, DiagnosticType>(diagnostic.name, diagnostic));
            }

            // Always last, with a null value; IsCustomDiagnosticNameVisible and
            // SelectedDiagnosticType treat the null value as "custom name".
            DiagnosticsCollection.Add(new KeyValuePair<string, DiagnosticType>(
                TranslationHelper.Translate("generic_insert_custom_diagnostic_name"), null));

            int index = defaultType == null ? -1 : DiagnosticsCollection.ToList().FindIndex(d => d.Value?.guid == defaultType.guid);
            // For example, candidates [T1, T2] with default T2 give index 1. With no default the
            // index is 0, which is the first candidate or, when there are none, the custom entry.
            DiagnosticsCollectionSelectedIndex = index >= 0 ? index : 0;
            // Setting the index does not call UpdateHaccp, so it is called here to match the new
            // selection.
            UpdateHaccp();
        }

        /// <summary>
        /// These handlers are async void and skip while a load or a save is running, so
        /// programmatic selections made by Load and by saving do not start extra reloads.
        /// </summary>
        public async void OnDataAcquisitionChanged()
        {
            if (_loaded && !IsRefreshing)
            {
                await LoadDiagnostics();
            }
        }

        public async void OnEquipmentChanged()
        {
            if (_loaded && !IsRefreshing)
            {
                await LoadDiagnostics();
            }
        }

        public void OnDiagnosticChanged()
        {
            if (_loaded && !IsRefreshing)
            {
                UpdateHaccp();
            }
        }

        /// <summary>
        /// Offers the HACCP limits when the chosen diagnostic supports them.
        /// </summary>
        private void UpdateHaccp()
        {
            var diagnostic = SelectedDiagnosticType;
            var equipment = SelectedEquipment;
            if (diagnostic == null || equipment == null || !diagnostic.supportsHaccp)
            {
                HaccpStepViewModel = null;
                return;
            }

            // The current HACCP model is kept when it already holds the same equipment and
            // diagnostic (compared with ==), so limits already typed are not lost.
            if (HaccpStepViewModel != null && HaccpStepViewModel.Equipment == equipment &&
                HaccpStepViewModel.DiagnosticType == diagnostic)
            {
                return;
            }

            HaccpStepViewModel = new HaccpStepViewModel(process, equipment, diagnostic);
        }

        /// <summary>
        /// Creates equipment through the equipment creation page and selects it.
        /// </summary>
        private async Task AddEquipment()
        {
            // EquipmentCreation is not an AssociationProcessViewModel.BaseProcess, so
            // EquipmentStepViewModel.SetResult installs nothing and goes straight to Next. The
            // empty associated list means no equipment is hidden from its list.
            var location = process.LocationStepViewModel?.GetResult();
            var creation = new EquipmentCreation(this);
            var equipmentStep = new EquipmentStepViewModel(creation, process.DeviceStepViewModel.GetResult().Core,
                location, new List<EquipmentCore>());
            // Step must be set before navigation, because EquipmentCreation.Next reads the result
            // from it.
            creation.Step = equipmentStep;
            // Awaited before the page opens, so CanCreateEquipment already reflects the loaded
            // models.
            await equipmentStep.LoadEquipmentModels();
            await App.NavigationService.NavigateAsync(new CreateEquipmentStepPage(equipmentStep), true);
        }

        private async Task OnEquipmentCreated(EquipmentCore core)
        {
            var response = await ApiRepository.GetEquipment(core.guid);
            // When the full equipment cannot be fetched, a wrapper built from the core alone is
            // used so the new equipment still appears.
            var equipment = response.Response ?? new Equipment(core, null, null);
            // Also added to the side result's shared list, which Load copies, so the same side can
            // offer this equipment later.
            SideResult.AssociatedEquipment.Add(equipment);
            EquipmentCollection.Add(new KeyValuePair<string, Equipment>(equipment.core.BaseDisplayName, equipment));
            OnPropertyChanged(nameof(IsAddEquipmentButtonVisible));
            // The new equipment is the last entry and is selected; the diagnostics are then
            // reloaded for it.
            EquipmentCollectionSelectedIndex = EquipmentCollection.Count - 1;
            await LoadDiagnostics();
        }

        /// <summary>
        /// Sends the configuration of the input, then the HACCP limits (or their removal), and
        /// goes back to the input selection.
        /// </summary>
        private async Task CreateConfiguration()
        {
            // Blocks a second submission while a load or a save is running.
            if (IsRefreshing)
            {
                return;
            }

            Error = null;
            CustomDiagnosticNameError = null;
            if (IsCustomDiagnosticNameVisible && string.IsNullOrWhiteSpace(CustomDiagnosticName))
            {
                CustomDiagnosticNameError = TranslationHelper.Translate("generic_mandatory_field");
                return;
            }

            // Returns with no message: the limits problem is shown through BoundsWarn.
            if (BoundsWarn || SelectedEquipment == null)
            {
                return;
            }

            IsRefreshing = true;
            // When the custom entry is chosen, the diagnostic guid is null and the trimmed custom
            // name is sent; otherwise only the guid is sent.
            var configuration = new NewConfiguration
            {
                sourceGuid = Input.DataSource.guid,
                acquisitionGuid = SelectedDataAcquisition?.guid,
                targetEquipmentGuid = SelectedEquipment.core.guid,
                diagnosticTypeGuid = SelectedDiagnosticType?.guid,
                diagnosticTypeCustomName = SelectedDiagnosticType == null ? CustomDiagnosticName.Trim() : null
            };

            string deviceGuid = process.DeviceStepViewModel.GetResult().Core.guid;
            var response = await ApiService.Put<object>(
                UriGenerator.GetDevicesConfigurationUrl(deviceGuid, Input.DataSource.guid, false), configuration);
            if (response.Error != null)
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return;
            }

            // HACCP is saved only after the configuration succeeds, and the page goes back only if
            // that also succeeds; otherwise it stays with Error set.
            bool haccpSaved = await SaveHaccp();
            IsRefreshing = false;
            if (haccpSaved)
            {
                await App.NavigationService.GoBack(1, true);
            }
        }

        private async Task<bool> SaveHaccp()
        {
            // No HACCP model means the diagnostic has no limits, so there is nothing to save.
            var haccp = HaccpStepViewModel;
            if (haccp == null)
            {
                return true;
            }

            // With the switch off, any existing HACCP configuration is deleted; when none exists
            // nothing is sent.
            if (!haccp.IsSwitchEnabled)
            {
                if (haccp.ExistingConfiguration != null)
                {
                    var deleted = await ApiRepository.DeleteSingleHaccpConfiguration(haccp.Equipment.core.guid, haccp.DiagnosticType.guid);
                    if (deleted.Error != null)
                    {
                        Error = TranslationHelper.Translate("generic_error");
                        return false;
                    }
                }

                return true;
            }

            // Unchanged values need no request.
            if (!haccp.HasValuesChanged())
            {
                return true;
            }

            // SendConfiguration reports through callbacks. The TaskCompletionSource turns them
            // into an awaitable bool, and TrySetResult keeps only the first outcome if both fire.
            var done = new TaskCompletionSource<bool>();
            haccp.SendConfiguration(
                ToCelsius(haccp.MinTemp),
                ToCelsius(haccp.MaxTemp),
                haccp.SelectedContentType,
                () => done.TrySetResult(true),
                () => done.TrySetResult(false),
                null);
            bool ok = await done.Task;
            if (!ok)
            {
                Error = TranslationHelper.Translate("generic_error");
            }

            return ok;
        }

        /// <summary>
        /// A temperature in the user's unit, in Celsius.
        /// </summary>
        private static double ToCelsius(double value) =>
            AppSettingsHelper.IsCelsiusOn ? value : UnitOfMeasurementHelper.FromFahrenheitToCelsius(value);

        /// <summary>
        /// The little process of the equipment creation page opened from this step: the equipment
        /// made comes back here.
        /// </summary>
        private class EquipmentCreation : IProcess
        {
            private readonly InputConfigurationStepViewModel owner;

            public EquipmentCreation(InputConfigurationStepViewModel owner)
            {
                this.owner = owner;
            }

            public EquipmentStepViewModel Step { get; set; }

            /// <summary>
            /// The result is read before going back. The creation page is then popped, and only
            /// after that is the equipment handed to the owner step.
            /// </summary>
            public async Task Next(string tag = null, bool animated = true)
            {
                var created = Step?.GetResult();
                await App.NavigationService.GoBack(1, animated);
                if (created != null)
                {
                    await owner.OnEquipmentCreated(created);
                }
            }

            public async Task Previous(string tag)
            {
                await App.NavigationService.GoBack(1, true);
            }

            /// <summary>
            /// Closing from the creation page closes the whole association process.
            /// </summary>
            public Task CloseProcess() => owner.process.CloseProcess();
        }
    }
}
