/*
 * Drives an equipment detail page by loading data and handing it to a CloudPageBuilder for
 * rendering. Initialize first renders the equipment image and photos. It then starts separate
 * asynchronous loads for the telemetry device and its diagnostics, the current alarms and the
 * sales figures. Each loader fetches from ApiRepository, stores the widget view models it builds
 * in properties, and calls the matching PageBuilder.Render method, using
 * Device.BeginInvokeOnMainThread where the work runs on Task.Run or touches the page from a
 * callback. PageBuilder must be assigned before Initialize runs, because every loader dereferences
 * it. While a photo upload is flagged, Initialize does nothing, and clearing the flag runs it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Models.Api.LocationsModels;
using Telneria.Models.Api.Sales;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Telneria.ViewModels.EquipmentPageVM.Widgets;
using SharpBlue2020;
using Xamarin.Forms;
using static Telneria.Helpers.SalesHelper;

namespace Telneria.ViewModels
{

    public class EquipmentCloudViewModel : BaseViewModel
    {
        private SalesWidgetCardsViewModel _salesWidgets;
        /// <summary>
        /// Stored inverted: Loading returns its negation, so a new instance reports Loading as true
        /// until a loader sets Loading to false.
        /// </summary>
        private bool _somethingLoaded;
        /// <summary>
        /// While true, Initialize returns at once; it is only changed through UploadingPhoto.
        /// </summary>
        private bool _uploadingPhoto;
        /// <summary>
        /// Placeholder shown until an equipment news response carries a last sign of life.
        /// </summary>
        private string _lastSignOfLife = TranslationHelper.Translate("generic_na");
        /// <summary>
        /// Filled by LoadAlarmTypes and replaced only on a non-null response, so a failed fetch
        /// keeps the list from an earlier reload.
        /// </summary>
        private SimpleList<AlarmType> _alarmTypes;
        /// <summary>
        /// Filled by LoadBackbone under the same rule as _alarmTypes: a null response leaves the
        /// previous backbone in place.
        /// </summary>
        private ConfigurationBackbone _backbone;

        //Equipment
        private Equipment _equipment;
        private TimeZoneInfo _equipmentTimezone;
        /// <summary>
        /// Taken from the equipment's core guid in the constructor and in reload; every API call in
        /// this class is keyed by it.
        /// </summary>
        private string EquipmentGuid;
        private CloudPageBuilder _pageBuilder;
        private WeekDaySalesWidgetCardsViewModel weekDaySalesWidget;
        private AlarmsWidgetViewModel alarmsWidgetViewModel;
        private TelemetryDeviceViewModel telemetryDeviceViewModel;
        private EquipmentStockLevelViewModel equipmentStockLevelViewModel;
        /// <summary>
        /// The three diagnostic collections are created once and are cleared and refilled by
        /// splitDiagnosticTypes rather than replaced, so anything bound to these instances sees the
        /// changes.
        /// </summary>
        private ObservableCollection<DiagnosticViewModel> doorStatuses = new ObservableCollection<DiagnosticViewModel>();
        private ObservableCollection<DiagnosticViewModel> statuses = new ObservableCollection<DiagnosticViewModel>();
        private ObservableCollection<DiagnosticViewModel> temperatures = new ObservableCollection<DiagnosticViewModel>();
        private DiagnosticViewModel signalPower;
        private SalesIndexesWidgetCardsViewModel salesIndexesWidget;

        //Sales
        private Dictionary<string, Product> products;


        /// <summary>
        /// Only stores the equipment, its guid and its time zone; no data is loaded until
        /// PageBuilder is set and Initialize is called.
        /// </summary>
        public EquipmentCloudViewModel(Equipment e, TimeZoneInfo equipmentTimeZone)
        {
            EquipmentGuid = e.core.guid;
            Equipment = e;
            EquipmentTimezone = equipmentTimeZone;
        }

      
        public ProductsConfigurationViewModel ProductsConfigurationViewModel { get; set; }


        public Equipment Equipment
        {
            get => _equipment;
            set => SetValue(ref _equipment, value);
        }

        public string LastSignOfLife
        {
            get => _lastSignOfLife;
            set => SetValue(ref _lastSignOfLife, value);
        }

        public WeekDaySalesWidgetCardsViewModel WeekDaySalesWidget
        {
            get => weekDaySalesWidget;
            set => SetValue(ref weekDaySalesWidget, value);
        }

        public SalesWidgetCardsViewModel SalesWidgetCardsViewModel
        {
            get => _salesWidgets;
            set => SetValue(ref _salesWidgets, value);
        }

        /// <summary>
        /// Setting Loading to false stores true in _somethingLoaded, and reading it returns the
        /// negation.
        /// </summary>
        public bool Loading
        {
            get => !_somethingLoaded;
            set => SetValue(ref _somethingLoaded, !value);
        }


        public SalesIndexesWidgetCardsViewModel SalesIndexesWidget
        {
            get => salesIndexesWidget;
            set => SetValue(ref salesIndexesWidget, value);
        }

        public TelemetryDeviceViewModel TelemetryDeviceViewModel
        {
            get => telemetryDeviceViewModel;
            set => SetValue(ref telemetryDeviceViewModel, value);
        }

        public EquipmentStockLevelViewModel EquipmentStockLevelViewModel
        {
            get => equipmentStockLevelViewModel;
            set => SetValue(ref equipmentStockLevelViewModel, value);
        }

        public TimeZoneInfo EquipmentTimezone
        {
            get => _equipmentTimezone;
            set => SetValue(ref _equipmentTimezone, value);
        }

        public CloudPageBuilder PageBuilder
        {
            get => _pageBuilder;
            set => SetValue(ref _pageBuilder, value);
        }

        public ObservableCollection<DiagnosticViewModel> Temperatures
        {
            get => temperatures;
            set => SetValue(ref temperatures, value);
        }

        public ObservableCollection<DiagnosticViewModel> Statuses
        {
            get => statuses;
            set => SetValue(ref statuses, value);
        }

        public ObservableCollection<DiagnosticViewModel> DoorStatuses
        {
            get => doorStatuses;
            set => SetValue(ref doorStatuses, value);
        }

        public DiagnosticViewModel SignalPower
        {
            get => signalPower;
            set => SetValue(ref signalPower, value);
        }

        public AlarmsWidgetViewModel AlarmsWidgetViewModel
        {
            get => alarmsWidgetViewModel;
            set => SetValue(ref alarmsWidgetViewModel, value);
        }


        /// <summary>
        /// Replaces the equipment, guid and time zone, then reruns Initialize; the products cache
        /// is kept, and if a photo upload is flagged the new values are stored but nothing reloads.
        /// </summary>
        public void reload(Equipment equipment, TimeZoneInfo timeZone)
        {
            EquipmentGuid = equipment.core.guid;
            Equipment = equipment;
            EquipmentTimezone = timeZone;

            Initialize();
        }

        /// <summary>
        /// The two render calls run synchronously; the three loaders are async void, so each runs
        /// to its first await and returns, and their results can arrive in any order.
        /// </summary>
        public void Initialize()
        {
            if (_uploadingPhoto)
                return;

            PageBuilder.RenderEquipmentTypeImage();
            PageBuilder.RenderPhotos();
            LoadTelemetryDevice();
            LoadEquipmentAlarmNow();
            LoadEquipmentSales();
        }
        async void LoadEquipmentSales()
        {
            // The double negation reduces to this: sales load only when the model has a sale unit
            // of measure and the user has sales data permission.
            if (!(Equipment.core.model.saleUnitOfMeasure == null || !PermissionsService.Equipment.HasPermissionForSalesData))
            {
                if (products == null)
                {
                    ApiResponse<SimpleList<Recipe>> recipes = await ApiRepository.GetRecipes();


                    // A null or empty recipe list ends the sales load, so neither sales widget is
                    // built and products stays null.
                    if (recipes.Response == null || recipes.Response.list.Count == 0)
                        return;

                    products = new Dictionary<string, Product>();
                    for (int i = 0; i < recipes.Response.list.Count; i++)
                    {
                        Recipe recipe = recipes.Response.list[i];
                        Product result;
                        // When several recipes share a product guid, the first one is kept and
                        // later ones are skipped.
                        if (!products.TryGetValue(recipe.productGuid, out result))
                            products.Add(recipe.productGuid, recipe.toProduct());
                    }
                }

                // This await only covers the first sales fetch; the ranking and rendering that
                // follow run in an un-awaited Task.Run. As a result, loadSalesByWeeksAsync starts
                // as soon as that fetch returns.
                await loadSalesLast4WeeksAsync(products);

                await loadSalesByWeeksAsync();
            }
        }


        async Task loadSalesLast4WeeksAsync(Dictionary<string, Product> products)
        {
            // .Value assumes EndOfTheDay returns a value for the equipment zone. The date steps
            // back one day before StartOfWeek is applied with Monday as the first day, and the
            // start is then moved 21 days earlier. For example, if StartOfWeek returns the Monday
            // of that week, a run on a Monday uses Sunday, so the window starts four Mondays back;
            // a run on a Tuesday starts three Mondays before yesterday's Monday.
            DateTime? nullable = DateUtils.EndOfTheDay(EquipmentTimezone);
            DateTime dateTime = nullable.Value;
            dateTime = DateUtils.StartOfWeek(dateTime.AddDays(-1.0), DayOfWeek.Monday);
            DateTime startDate = dateTime.AddDays(-21.0);
            // Passing an empty DateTime? as the end date leaves the range open-ended; the data is
            // requested per day.
            ApiResponse<BrandSales> equipmentSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, startDate, new DateTime?(), SalePeriod.TimeGranularity.DAILY);

            if (equipmentSales.Response != null)
                _ = Task.Run(async () =>
                {

                    BrandSalesBean brandSalesBean = SalesHelper.prepareBrandSales(equipmentSales.Response, products);

                    if (brandSalesBean != null)
                    {
                        // Three rank queries run in sequence: by location type, across all
                        // equipment, and nearby. A null response leaves only that rank null and
                        // does not stop the widget.
                        ApiResponse<Rank> equipmentRank = await ApiRepository.GetEquipmentRank(EquipmentGuid, startDate, RankType.Domain.LOC_TYPE, "sales");
                        Rank rankByLocType = null;
                        if (equipmentRank.Response != null)
                            rankByLocType = equipmentRank.Response;

                        ApiResponse<Rank> globalEquipmentRank = await ApiRepository.GetEquipmentRank(EquipmentGuid, startDate, RankType.Domain.ALL, "sales");
                        Rank globalRank = null;
                        if (globalEquipmentRank.Response != null)
                            globalRank = globalEquipmentRank.Response;

                        ApiResponse<Rank> nearEquipmentRank = await ApiRepository.GetEquipmentRank(EquipmentGuid, startDate, RankType.Domain.NEAR, "sales");
                        Rank nearRank = null;
                        if (nearEquipmentRank.Response != null)
                            nearRank = nearEquipmentRank.Response;
                        List<CategoryBrandSalesWithTotal> widgetListModel = new List<CategoryBrandSalesWithTotal>();
                        // A single category entry is built from the equipment model; it
                        // dereferences the installation's plant location type, so that chain must
                        // be present.
                        widgetListModel.Add(new CategoryBrandSalesWithTotal(new EquipmentCategory(Equipment.core.model.category, Equipment.core.model.categoryGuid, Equipment.core.model.saleUnitOfMeasure), brandSalesBean, rankByLocType, globalRank, nearRank, Equipment.equipmentInstallation.plant.location.type.name));
                        // The property is assigned on the background thread; only the render call
                        // is marshalled to the main thread.
                        this.SalesWidgetCardsViewModel = new SalesWidgetCardsViewModel(widgetListModel);
                        Device.BeginInvokeOnMainThread((Action)(() => PageBuilder.RenderSales()));


                        // The week-day widget is derived from the same single-entry list, so both
                        // sales cards describe the same category data.
                        List<CategoryWeekSales> categoryWeekSalesList = new List<CategoryWeekSales>();
                        foreach (CategoryBrandSalesWithTotal salesWithTotal in widgetListModel)
                            categoryWeekSalesList.Add(salesWithTotal.toCategoryWeekSales());
                        WeekDaySalesWidget = new WeekDaySalesWidgetCardsViewModel(categoryWeekSalesList);
                        Device.BeginInvokeOnMainThread((Action)(() => PageBuilder.RenderSalesByWeeks()));
                    }
                });
        }

        /// <summary>
        /// Nothing inside is awaited here, so the method completes right after scheduling the
        /// background task.
        /// </summary>
        async Task loadSalesByWeeksAsync()
        {
            _ = Task.Run(async () =>
            {
                // Five range fetches run in sequence, and a null response at any step abandons the
                // whole indexes widget without rendering anything.
                ApiResponse<BrandSales> lastTwoWeeksSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, DateUtils.TwoWeeksAgo(EquipmentTimezone), DateUtils.EndOfTheDay(EquipmentTimezone), SalePeriod.TimeGranularity.DAILY);
                if (lastTwoWeeksSales.Response == null)
                    return;
                ApiResponse<BrandSales> currentMonthSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, new DateTime?(DateUtils.StartOfMonth(EquipmentTimezone)), new DateTime?(DateUtils.EndOfTheDay(EquipmentTimezone)), SalePeriod.TimeGranularity.DAILY);
                if (currentMonthSales.Response == null)
                    return;
                // Runs from two months ago up to the start of the current month, and is stored as
                // lastTwoMonthsSales below.
                ApiResponse<BrandSales> lastMonthSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, DateUtils.TwoMonthsAgo(EquipmentTimezone), new DateTime?(DateUtils.StartOfMonth(EquipmentTimezone)), SalePeriod.TimeGranularity.DAILY);
                if (lastMonthSales.Response == null)
                    return;
                // The yearly ranges use monthly granularity: this year runs up to the start of
                // next month, and the previous range spans from two years ago to one year ago.
                ApiResponse<BrandSales> currentYearsSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, new DateTime?(DateUtils.StartOfYear(EquipmentTimezone)), new DateTime?(DateUtils.StartOfNextMonth(EquipmentTimezone)), SalePeriod.TimeGranularity.MONTHLY);
                if (currentYearsSales.Response == null)
                    return;
                ApiResponse<BrandSales> lastYearsSales = await ApiRepository.GetEquipmentSales(EquipmentGuid, DateUtils.TwoYearsAgo(EquipmentTimezone), new DateTime?(DateUtils.YearAgo(EquipmentTimezone)), SalePeriod.TimeGranularity.MONTHLY);
                if (lastYearsSales.Response == null)
                    return;
                List<Telneria.Models.Api.Sales.CategorySalesIndexes> salesWithTotals = new List<Telneria.Models.Api.Sales.CategorySalesIndexes>();
                Telneria.Helpers.SalesHelper.CategorySalesGroup categorySalesGroup = new Telneria.Helpers.SalesHelper.CategorySalesGroup(new EquipmentCategory(Equipment.core.model.category, Equipment.core.model.categoryGuid, Equipment.core.model.saleUnitOfMeasure));
                categorySalesGroup.lastTwoWeeksSales = lastTwoWeeksSales.Response.sales;
                categorySalesGroup.currentMonthSales = currentMonthSales.Response.sales;
                categorySalesGroup.lastTwoMonthsSales = lastMonthSales.Response.sales;
                categorySalesGroup.currentYearsSales = currentYearsSales.Response.sales;
                categorySalesGroup.lastYearsSales = lastYearsSales.Response.sales;
                // Indexes are computed in the equipment's time zone; an empty result leaves the
                // widget unset and unrendered.
                Telneria.Models.Api.Sales.CategorySalesIndexes categorySalesIndexes = categorySalesGroup.toCategorySalesIndexes(EquipmentTimezone);
                if (categorySalesIndexes.IsEmpty())
                    return;
                // The list update, the property assignment and the render all happen on the main
                // thread.
                Device.BeginInvokeOnMainThread((Action)(() =>
                {
                    salesWithTotals.Add(categorySalesIndexes);
                    this.SalesIndexesWidget = new SalesIndexesWidgetCardsViewModel(salesWithTotals);
                    PageBuilder.RenderSalesIndexes();
                }));
            });
        }

        /// <summary>
        /// TelemetryDeviceViewModel is always created, with a null device when no telemetry
        /// installation exists. Diagnostics then come from the device configuration when the device
        /// model is configurable, or from the generic equipment diagnostic types otherwise.
        /// </summary>
        async void LoadTelemetryDevice()
        {
            TelemetryDeviceInstallation td = Equipment.telemetryDeviceInstallation;
            TelemetryDeviceViewModel = new TelemetryDeviceViewModel(td?.device, EquipmentGuid);
            if (td != null)
            {
                ApiResponse<EquipmentNews> equipmentNews = await ApiRepository.GetEquipmentNews(EquipmentGuid);
                // LastSignOfLife changes only when the response, its payload and its last sign of
                // life are all present; otherwise the current text stays.
                if (equipmentNews != null && equipmentNews.Response != null && equipmentNews.Response.lastSignOfLife != null)
                {
                    Telneria.Models.Api.LastSignOfLife lastSignOfLife = equipmentNews.Response.lastSignOfLife;
                    LastSignOfLife = lastSignOfLife.DisplayDate;
                }
                // When an installation exists, its device and model are assumed non-null.
                if (td.device.model.configurable)
                    LoadDiagnosticTypesFromConfiguration(td.device.guid);
                else
                    LoadDiagnosticTypes();
            }
            else
                LoadDiagnosticTypes();
        }

        async Task LoadBackbone(String telemetryDeviceGuid)
        {
            ApiResponse<ConfigurationBackbone> configuration = await ApiRepository.GetDeviceConfigurationBackbone(telemetryDeviceGuid);
            if (configuration.Response != null)
                _backbone = configuration.Response;
        }

        async Task LoadAlarmTypes()
        {
            ApiResponse<SimpleList<AlarmType>> query = await ApiRepository.GetAlarmTypes();
            if (query.Response != null)
                _alarmTypes = query.Response;
        }

        /// <summary>
        /// Backbone and alarm types are awaited first so that AlarmConfigurationHelper can be
        /// built. If the backbone is missing or there are no alarm types, every entry gets a null
        /// alarm. A null configuration response renders nothing and leaves Loading unchanged.
        /// </summary>
        async void LoadDiagnosticTypesFromConfiguration(string telemetryDeviceGuid)
        {
            await LoadBackbone(telemetryDeviceGuid);
            await LoadAlarmTypes();
            ApiResponse<Configuration> configuration = await ApiRepository.GetDeviceConfiguration(telemetryDeviceGuid);
            if (configuration.Response != null)
            {
                List<DataConfiguration> dataConfigurationsOfEquipment = configuration.Response.getDataConfigurationsOfEquipment(EquipmentGuid);
                // Sorts with DataConfiguration's own ordering, which fixes the order in which
                // widgets are added.
                dataConfigurationsOfEquipment.Sort();
                List<DiagnosticTypeAlarmConfig> diagnosticConfigs = new List<DiagnosticTypeAlarmConfig>();
                AlarmConfigurationHelper config = null;
                if (_backbone != null && _alarmTypes != null && _alarmTypes.list.Count > 0)
                    config = new AlarmConfigurationHelper(telemetryDeviceGuid, _backbone, _alarmTypes);
                foreach (DataConfiguration dataConfiguration in dataConfigurationsOfEquipment)
                {
                    // Data configurations without a diagnostic type are skipped.
                    if (dataConfiguration.diagnosticType != null)
                        diagnosticConfigs.Add(new DiagnosticTypeAlarmConfig(dataConfiguration.diagnosticType, config != null ? config.getAlarm(dataConfiguration) : null));
                }
                splitDiagnosticTypes(new SimpleList<DiagnosticTypeAlarmConfig>(diagnosticConfigs));
            }
        }

        async void LoadDiagnosticTypes()
        {
            // Every returned type is wrapped with a null alarm, since this path has no device
            // configuration to take alarms from.
            ApiResponse<SimpleList<DiagnosticType>> diagnosticTypes = await ApiRepository.GetEquipmentDiagnosticTypes(EquipmentGuid, true);
            if (diagnosticTypes.Response != null)
            {
                List<DiagnosticTypeAlarmConfig> diagnosticConfigs = new List<DiagnosticTypeAlarmConfig>();
                for (int index = 0; index < diagnosticTypes.Response.list.Count; ++index)
                    diagnosticConfigs.Add(new DiagnosticTypeAlarmConfig(diagnosticTypes.Response.list[index], null));
                splitDiagnosticTypes(new SimpleList<DiagnosticTypeAlarmConfig>(diagnosticConfigs));
            }
        }

        /// <summary>
        /// The null branch only clears the page; both callers shown always pass a non-null list, so
        /// the rebuild branch is the one that runs.
        /// </summary>
        void splitDiagnosticTypes(SimpleList<DiagnosticTypeAlarmConfig> diagnosticTypes)
        {
            if (diagnosticTypes == null)
            {
                PageBuilder.clearDiagnostics();
            }
            else
            {
                PageBuilder.clearDiagnostics();
                SignalPower = null;
                Temperatures.Clear();
                DoorStatuses.Clear();
                Statuses.Clear();
                // The tests are independent, so one diagnostic can land in more than one bucket.
                // If several are signal power, the last one wins.
                foreach (DiagnosticTypeAlarmConfig diagnosticTypeAlarmConfig in diagnosticTypes.list)
                {
                    // Each bucket is gated by its own permission; when a permission is missing,
                    // the diagnostic is dropped silently.
                    if (diagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_LINE_CHART_WIDGET) && PermissionsService.Equipment.HasPermissionForTemperaturesData)
                        Temperatures.Add(new TemperatureWidgetViewModel(diagnosticTypeAlarmConfig, EquipmentGuid, EquipmentTimezone));
                    if (diagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_STATE_WIDGET))
                    {
                        // State widgets are split into door switches and other inputs, and each
                        // side is checked against its own permission.
                        if (diagnosticTypeAlarmConfig.DiagnosticType.isDoorStatusSwitch())
                        {
                            if (PermissionsService.Equipment.HasPermissionForDoorStatusData)
                                DoorStatuses.Add(new StatusDiagnosticViewModel(diagnosticTypeAlarmConfig, EquipmentGuid, EquipmentTimezone));
                        }
                        else if (PermissionsService.Equipment.HasPermissionForInputStatusData)
                            Statuses.Add(new StatusDiagnosticViewModel(diagnosticTypeAlarmConfig, EquipmentGuid, EquipmentTimezone));
                    }
                    if (diagnosticTypeAlarmConfig.DiagnosticType.isSignalPower() && PermissionsService.Equipment.HasPermissionForNetworkStatus)
                        SignalPower = new NetworkStatusDiagnosticViewModel(diagnosticTypeAlarmConfig.DiagnosticType, EquipmentGuid, EquipmentTimezone);
                }
                // Started after Temperatures is refilled, because it reads that collection. Being
                // async void, it only runs to its first await before the renders below.
                LoadHaccpConfigurations();
                // Marks the page as loaded even when every bucket is empty.
                Loading = false;
                PageBuilder.RenderTemperatures();
                PageBuilder.RenderSignalPower();
                PageBuilder.RenderDoorStatuses();
                PageBuilder.RenderStatuses();
            }
        }
       
        async void LoadEquipmentAlarmNow()
        {
            // Without alarm list permission the alarms widget is never created or rendered.
            if (!PermissionsService.Alarms.HasPermissionForAccessEquipmentListAlarms)
                return;
            ApiResponse<PagingList<Alarm>> equipmentAlarmNow = await ApiRepository.GetEquipmentAlarmNow(EquipmentGuid);
            if (equipmentAlarmNow.Response != null)
            {
                int iCountPendingsAlarms = 0;
                int iCountClosedAlarms = 0;
                foreach (Alarm alarm in equipmentAlarmNow.Response.list)
                {
                    // Status codes 0 and 1 count as pending and 2 as closed; any other code is
                    // ignored. For example, codes "0", "1", "2" and "5" give 2 pending and 1
                    // closed. int.Parse throws on a non-numeric code.
                    if (int.Parse(alarm.statusCode) == 0 || int.Parse(alarm.statusCode) == 1)
                        ++iCountPendingsAlarms;
                    else if (int.Parse(alarm.statusCode) == 2)
                        ++iCountClosedAlarms;
                }
                Device.BeginInvokeOnMainThread((Action)(() =>
                {
                    AlarmsWidgetViewModel = new AlarmsWidgetViewModel(EquipmentGuid, iCountPendingsAlarms.ToString(), iCountClosedAlarms.ToString());
                    Loading = false;
                    PageBuilder.RenderAlarms();
                }));
            }
            else
            {
                // A null response still renders an alarms widget with zero counts, but, unlike the
                // branch above, it does not clear Loading.
                Device.BeginInvokeOnMainThread((Action)(() =>
                {
                    AlarmsWidgetViewModel = new AlarmsWidgetViewModel(EquipmentGuid, "0", "0");
                    PageBuilder.RenderAlarms();
                }));
            }
        }

        async void LoadHaccpConfigurations()
        {
            List<HaccpWidgetViewModel> configured;
            List<HaccpWidgetViewModel> notConfigured;
            // HACCP widgets load only with view or edit permission; a null configuration response
            // renders nothing.
            if (PermissionsService.Equipment.HasPermissionToViewHaccp || PermissionsService.Equipment.HasPermissionToEditHaccp)
            {
                List<JSONHaccpConfiguration> configurations = new List<JSONHaccpConfiguration>();
                ApiResponse<SimpleList<JSONHaccpConfiguration>> query = await ApiRepository.GetHaccpConfigurations(EquipmentGuid);
                if (query.Response != null)
                {
                    configurations = query.Response.list;
                    configured = new List<HaccpWidgetViewModel>();
                    notConfigured = new List<HaccpWidgetViewModel>();
                    using (IEnumerator<DiagnosticViewModel> enumerator = temperatures.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            DiagnosticViewModel diagnostic = enumerator.Current;
                            // Only temperature diagnostics that support HACCP are considered.
                            if (diagnostic.DiagnosticTypeAlarmConfig.DiagnosticType.supportsHaccp)
                            {
                                bool configuredFlag = false;
                                // The break keeps only the first configuration whose target
                                // diagnostic guid matches.
                                foreach (JSONHaccpConfiguration configuration in configurations.Where((c) => c.targetDiagnosticType.guid == diagnostic.DiagnosticTypeAlarmConfig.DiagnosticType.guid))
                                {
                                    configuredFlag = true;
                                    configured.Add(new HaccpWidgetViewModel(Equipment, diagnostic.DiagnosticTypeAlarmConfig.DiagnosticType, configuration));
                                    break;
                                }
                                // An unmatched diagnostic is offered as not configured only when
                                // the telemetry device is not configurable and the user may edit
                                // HACCP.
                                if (!configuredFlag && !IsTelemetryDeviceConfigurable() && PermissionsService.Equipment.HasPermissionToEditHaccp)
                                    notConfigured.Add(new HaccpWidgetViewModel(Equipment, diagnostic.DiagnosticTypeAlarmConfig.DiagnosticType));
                            }
                        }
                    }
                    // Reports are fetched one widget at a time before the single render call, so
                    // the render waits for every report.
                    foreach (HaccpWidgetViewModel model in configured)
                        await SetupConfiguredHaccpDevices(model);
                    Device.BeginInvokeOnMainThread((Action)(() => PageBuilder.RenderHACCP(configured, notConfigured)));
                }
            }
        }

        /// <summary>
        /// Returns false when there is no TelemetryDeviceViewModel or when it reports no device
        /// present.
        /// </summary>
        bool IsTelemetryDeviceConfigurable()
        {
            if (this.TelemetryDeviceViewModel != null && TelemetryDeviceViewModel.IsDevicePresent)
                return this.TelemetryDeviceViewModel.TelemetryDeviceCore.model.configurable;
            return false;
        }

        async Task SetupConfiguredHaccpDevices(HaccpWidgetViewModel model)
        {
            // Requests an hourly report with no start or end date, in the temperature unit from
            // the app settings.
            ApiResponse<HaccpReport> query = await ApiRepository.GetHaccpReport(model.Configuration.equipmentGuid, model.DiagnosticType.guid, DateUtils.TimeGranularity.HOURLY, null, null, AppSettingsHelper.TemperatureUnitOfMeasure);
            if (query.Response != null)
            {

                // A response without a payload leaves the widget's ConfigurationManager unset.
                model.ConfigurationManager = new HaccpWidgetViewModel.HaccpConfigurationManager(query.Response.configurations.Values.ToList());
                bool firstTimestampFlag = true;
                // The first record is skipped and each later one is added. For example, records
                // r0, r1 and r2 add r1 and r2.
                foreach (HaccpReport.Record row in query.Response.records)
                {
                    if (firstTimestampFlag)
                        firstTimestampFlag = false;
                    else
                        model.ConfigurationManager.AddTemperatureRecord(row);
                }
            }
        }

        /// <summary>
        /// Sends the device's current geolocation as the latitude and longitude of the
        /// installation's plant location. Returns true when the response carries a payload.
        /// </summary>
        public async Task<bool> FixLocation()
        {
            LocationPatch locationPatch = new LocationPatch()
            {
                lat = new double?(GeolocationHelper.MyPosition.Latitude),
                lon = new double?(GeolocationHelper.MyPosition.Longitude)
            };
            ApiResponse<object> apiResponse = await ApiRepository.UpdateLocationInfo(Equipment.equipmentInstallation.plant.location.guid, locationPatch);
            return apiResponse.Response != null;
        }

        /// <summary>
        /// Passing true blocks Initialize. Passing false clears the block and reloads the page
        /// straight away.
        /// </summary>
        public void UploadingPhoto(bool uploading)
        {
            _uploadingPhoto = uploading;
            if (!_uploadingPhoto)
            {
                Initialize();
            }
        }
    }
}
