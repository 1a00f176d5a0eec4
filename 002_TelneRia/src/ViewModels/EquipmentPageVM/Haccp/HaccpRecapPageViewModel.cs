using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Pages.Equipment.HaccpConfiguration;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;

namespace Telneria.ViewModels.EquipmentPageVM.Haccp
{
    /// <summary>
    /// The HACCP recap of an equipment: one row per probe that supports HACCP, configured or
    /// not, from which a probe is configured, edited or its configuration deleted.
    /// </summary>
    public class HaccpRecapPageViewModel : StatedUiElement
    {
        public HaccpRecapPageViewModel(Equipment equipment)
        {
            Equipment = equipment;
        }

        public Equipment Equipment { get; }

        /// <summary>The rows of the list.</summary>
        public ObservableCollection<HaccpRecapInfo> Infos { get; } = new ObservableCollection<HaccpRecapInfo>();

        /// <summary>
        /// Reloads the probes of the equipment and their configurations; false when a call fails.
        /// </summary>
        public async Task<bool> FetchData()
        {
            var equipmentGuid = Equipment?.core?.guid;
            if (equipmentGuid == null)
            {
                return false;
            }

            var typesResult = await ApiRepository.GetEquipmentDiagnosticTypes(equipmentGuid, null);
            var configurationsResult = await ApiRepository.GetHaccpConfigurations(equipmentGuid);
            if (typesResult.Error != null || typesResult.Response == null
                || configurationsResult.Error != null || configurationsResult.Response == null)
            {
                return false;
            }

            var configurations = configurationsResult.Response.list ?? new List<JSONHaccpConfiguration>();
            var canEdit = PermissionsService.Equipment.HasPermissionToEditHaccp;
            var infos = (typesResult.Response.list ?? new List<DiagnosticType>())
                .Where(dt => dt != null && dt.supportsHaccp)
                .Select(dt => new HaccpRecapInfo(dt,
                    configurations.FirstOrDefault(c => c.targetDiagnosticType?.guid == dt.guid), canEdit))
                .ToList();

            // Configurations of probes the equipment no longer reports are still shown, so they
            // can be deleted.
            infos.AddRange(configurations
                .Where(c => c.targetDiagnosticType != null && infos.All(i => i.DiagnosticType.guid != c.targetDiagnosticType.guid))
                .Select(c => new HaccpRecapInfo(c.targetDiagnosticType, c, canEdit)));

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Infos.Clear();
                foreach (var info in infos)
                {
                    Infos.Add(info);
                }
            });
            return true;
        }

        /// <summary>Opens the configuration page of a probe that has none yet.</summary>
        public void Configure(HaccpRecapInfo info)
        {
            if (info?.DiagnosticType == null)
            {
                return;
            }

            var model = new HaccpConfigurationViewModel(Equipment, info.DiagnosticType);
            App.NavigationService.NavigateAsync(new HaccpConfigurationPage(model));
        }

        /// <summary>Opens the configuration page filled with the probe's saved configuration.</summary>
        public void Edit(HaccpRecapInfo info)
        {
            if (info?.DiagnosticType == null)
            {
                return;
            }

            var model = new HaccpConfigurationViewModel(Equipment, info.DiagnosticType);
            App.NavigationService.NavigateAsync(new HaccpConfigurationPage(model, info.Configuration));
        }

        /// <summary>Deletes the probe's configuration; false when the server refuses.</summary>
        public async Task<bool> Delete(HaccpRecapInfo info)
        {
            if (info?.DiagnosticType == null || Equipment?.core?.guid == null)
            {
                return false;
            }

            var result = await ApiRepository.DeleteSingleHaccpConfiguration(Equipment.core.guid, info.DiagnosticType.guid);
            return result.Error == null;
        }
    }

    /// <summary>
    /// One probe of the HACCP recap: its diagnostic type and its configuration (null while not
    /// configured).
    /// </summary>
    public class HaccpRecapInfo
    {
        public HaccpRecapInfo(DiagnosticType diagnosticType, JSONHaccpConfiguration configuration, bool canEdit)
        {
            DiagnosticType = diagnosticType;
            Configuration = configuration;
            CanEdit = canEdit;
        }

        public DiagnosticType DiagnosticType { get; }

        public JSONHaccpConfiguration Configuration { get; }

        /// <summary>The user may configure, edit and delete.</summary>
        public bool CanEdit { get; }

        public bool IsConfigured => Configuration != null;

        public string Name => DiagnosticType?.name;

        /// <summary>The content type of the configuration, empty while not configured.</summary>
        public string ContentType => Configuration?.productCategory?.name ?? "";

        /// <summary>The limits in the user's unit, e.g. "0 °C / 4 °C"; the "not configured" text otherwise.</summary>
        public string Description
        {
            get
            {
                if (Configuration == null)
                {
                    return TranslationHelper.Translate("haccp_not_configured");
                }

                var unit = AppSettingsHelper.TemperatureUnitOfMeasureText;
                var min = System.Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(Configuration.minTemperature), 2);
                var max = System.Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(Configuration.maxTemperature), 2);
                return $"{ContentType} {min}{unit} / {max}{unit}".Trim();
            }
        }
    }
}
