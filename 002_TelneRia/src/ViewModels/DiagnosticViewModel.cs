/*
 * Backs one dashboard widget for an equipment and a diagnostic type. Building it starts a load
 * that posts a diagnostic filter, by default the last six hours in the equipment's time zone,
 * stores the returned filter guid and then fetches the equipment's diagnostics with that guid.
 * Later refresh calls reuse the stored guid and skip the filter post. Results are applied on the
 * main thread by setting Data, flipping Loaded and calling onDataLoaded, which subclasses override
 * along with ComposeDiagnosticFilter and WidgetTitle. Title, icon name and icon color come from
 * the diagnostic type, checked as door status switch first, then signal power for the icon and
 * color, then format.
 */
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using Telneria.Models.Api;
using Xamarin.Forms;
using Telneria.Models.Api.Filters;
using Telneria.Helpers;


namespace Telneria.ViewModels
{
    /**
     * Supplies data given loaded device guid and diagnostic type.
     * Used in temperature, static values and status widgets.
     * creates the filter used on the diagnostic GET method by diagnostic type and equipment guid.
     * each implementation of this class is a widget on UI. 
     * */
    public class DiagnosticViewModel : BaseViewModel, IDisposable
    {

        private readonly string _equipmentGuid;
        private SimpleList<Diagnostic> _data;
        /// <summary>
        /// Stays null until a filter post succeeds; LoadData uses null to decide whether to create
        /// the filter, so a failed post is retried on the next refresh.
        /// </summary>
        private string _diagnosticFilterGuid;
        private DiagnosticTypeAlarmConfig _diagnosticType;

        /// <summary>
        /// Passed into filter composition and exposed to subclasses for time handling.
        /// </summary>
        protected TimeZoneInfo _equipmentTimeZone;

        public SimpleList<Diagnostic> Data
        {
            get => _data;
            set => SetValue(ref _data, value);
        }

        public DiagnosticTypeAlarmConfig DiagnosticTypeAlarmConfig
        {
            get => _diagnosticType;
            set => SetValue(ref _diagnosticType, value);
        }


        // show loader on the widget
        bool _loading = true;

        public DiagnosticViewModel(DiagnosticTypeAlarmConfig diagnosticType, string equipmentGuid, TimeZoneInfo equipmentTimeZone)
        {
            _diagnosticType = diagnosticType;
            _equipmentGuid = equipmentGuid;
            _equipmentTimeZone = equipmentTimeZone;
            // ComposeDiagnosticFilter runs synchronously inside this call, before the first await,
            // so an override executes before a derived constructor body and can rely only on
            // fields set above.
            LoadData();
        }

        public virtual string WidgetTitle
        {
            get
            {
                // A door status switch gets the door openings status title whatever its format;
                // state-widget types put their name into the status title; every other type shows
                // its name in upper case.
                if (DiagnosticTypeAlarmConfig.DiagnosticType.isDoorStatusSwitch())
                {
                    return string.Format(TranslationHelper.Translate("widget_status_title"), TranslationHelper.Translate("generic_doors_openings")).ToUpper();
                }
                else
                {
                    if (DiagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_STATE_WIDGET))
                    {
                        return string.Format(TranslationHelper.Translate("widget_status_title"), DiagnosticTypeAlarmConfig.DiagnosticType.name).ToUpper();
                    }
                }
                return DiagnosticTypeAlarmConfig.DiagnosticType.name.ToUpper();
            }
        }

        public bool Loaded
        {
            get => !_loading;
            // Stored inverted: setting Loaded to true writes false into _loading, which starts
            // true so the loader shows.
            private set => SetValue(ref _loading, !value);
        }

        public string WidgetIcon
        {
            get
            {
                // The branch order decides the icon; a type matching none of them gets null.
                if (DiagnosticTypeAlarmConfig.DiagnosticType.isDoorStatusSwitch()) return "ic_door_status";
                else if (DiagnosticTypeAlarmConfig.DiagnosticType.isSignalPower()) return "ic_network_status_widget";
                else if (DiagnosticTypeAlarmConfig.DiagnosticType.format.HasValue)
                {
                    if (DiagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_LINE_CHART_WIDGET)) return "temperature_icon";
                    else if (DiagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_STATE_WIDGET)) return "input_status_icon";
                }
                return null;
            }
            private set { }
        }


        public Color? WidgetIconColor
        {
            get
            {
                if (DiagnosticTypeAlarmConfig.DiagnosticType.isDoorStatusSwitch()) return Color.FromHex("#776384");
                else if (DiagnosticTypeAlarmConfig.DiagnosticType.isSignalPower()) return Color.FromHex("#102C54");
                else if (DiagnosticTypeAlarmConfig.DiagnosticType.format.HasValue)
                {
                    if (DiagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_LINE_CHART_WIDGET)) return Color.FromHex("#91535D");
                    else if (DiagnosticTypeAlarmConfig.DiagnosticType.format.Equals(DiagnosticType.FORMAT.MOBILE_STATE_WIDGET)) return Color.FromHex("#5A819F");
                }
                // No branch returns null, so a type matching none of them gets a transparent
                // color.
                return Color.Transparent;
            }
            private set { }
        }

        public void Dispose()
        {
            // Sets the field directly instead of through SetValue, so no property change is
            // raised.
            _data = null;
        }

        /**
         * force request to get diagnostic
         * */
        public void refresh()
        {
            LoadData();
        }

        private void LoadData()
        {
            // The first load creates the filter; later loads go straight to the diagnostics call
            // with the stored guid.
            if (_diagnosticFilterGuid == null)
                LoadFilterAndDiagnostics();
            else
                LoadDiagnostics(); 
        }

        /**
         * create diagnostic filter, get its guid and finally get the diagnostic data.
         * */
        private async void LoadFilterAndDiagnostics()
        {
            ApiResponse<DiagnosticFilter> filter = await ApiRepository.PostDiagnosticFilter(ComposeDiagnosticFilter());
            // A failed post leaves the guid null and Data unchanged, and the widget keeps its
            // loader.
            if (filter.Response != null)
            {
                _diagnosticFilterGuid = filter.Response.guid;
                LoadDiagnostics();
            }
        }

        public string GetEquipmentGuid()
        {
            return _equipmentGuid;
        }

        public TimeZoneInfo GetEquipmentTimeZoneInfo()
        {
            return _equipmentTimeZone;
        }

        /**
         * get the diagnostic data using the diagnostic filter.
         * */
        private async void LoadDiagnostics()
        {
            var diags = await ApiRepository.GetEquipmentDiagnostics(_equipmentGuid, _diagnosticFilterGuid);
            // Bound properties are changed on the main thread because the UI observes them.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // A failed fetch changes nothing, so Data and Loaded keep their previous values.
                if (diags.Response != null)
                {
                    Loaded = true;
                    Data = diags.Response;
                    onDataLoaded();
                }
            });
        }

        /**
         * compose the filter for the last 6 hours.
         * */
        protected virtual DiagnosticFilter ComposeDiagnosticFilter()
        {
            // Default six-hour window; subclasses override this to request other ranges.
            return DiagnosticFilter.Last6Hours(DiagnosticTypeAlarmConfig.DiagnosticType.guid, _equipmentTimeZone);
        }


        /**
         * called when diagnostic data is received.
         * */
        protected virtual void onDataLoaded()
        {
        }

    }
}
