/*
 * Backs the alarm summary widget for one equipment. It holds the pending and closed alarm counts
 * as strings and maps them to icon resource names. On tap, it opens the alarm list page for that
 * equipment when the user's permissions allow it.
 */
using Telneria.Pages.Equipment;
using Xamarin.Forms;
using Telneria.Services.Data;
using Telneria.Helpers;
using Telneria.Models.Api.Filters;
using Telneria.Services.Permissions;
using Telneria.Pages.Equipment.AlarmsList;
using Telneria.Services.Data.RestApi.network;
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    public class AlarmsWidgetViewModel : BaseViewModel
    {
        private readonly string EquipmentGuid;
        private string _closedAlarms = "0";
        private string _pendingsAlarms = "0";
        private static readonly string IC_ALARM_GREEN = "ic_widget_alarm_green";
        private static readonly string IC_ALARM_RED = "ic_widget_alarm_red";
        private static readonly string IC_ALARM_GRAY = "ic_widget_alarm_gray";
        public long lastRequest = -1;
        public AlarmsWidgetViewModel(string equipmentGuid,string pendingAlarms,string closedAlarms)
        {
            EquipmentGuid = equipmentGuid;
            PendingsAlarms = pendingAlarms;
            ClosedAlarms = closedAlarms;

            AlarmsEquipmentTappedCommand = new Command(AlarmsEquipmentTapped);
        }

        public Command AlarmsEquipmentTappedCommand { get; set; }

        public string PendingsAlarms
        {
            get { return _pendingsAlarms; }

            set { SetValue(ref _pendingsAlarms, value, nameof(PendingsAlarms)); }
        }

        public string ClosedAlarms
        {
            get { return _closedAlarms; }

            set { SetValue(ref _closedAlarms, value, nameof(ClosedAlarms)); }
        }

        /// <summary>
        /// Compares the text exactly with "0": "0" gives the green icon, while any other text, such
        /// as "3" or "00", gives the red one.
        /// </summary>
        public string PendingsAlarmsImage
        {
            get
            { 
                if (PendingsAlarms.Equals("0"))
                {
                    return IC_ALARM_GREEN;
                }
                    return IC_ALARM_RED;
            }
        }

        /// <summary>
        /// Closed alarms use the grey icon whatever their count.
        /// </summary>
        public string ClosedAlarmsImage
        {
            get
            {
                   return IC_ALARM_GRAY;
            }
        }
        /// <summary>
        /// Runs inside the double-click guard and navigates to the list page for the stored
        /// equipment GUID only when alarm-list access is permitted; otherwise the tap does nothing.
        /// </summary>
        public void AlarmsEquipmentTapped()
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                if (PermissionsService.PermitsAccessEquipmentListAlarms)
                {
                    var pageToNavigate = new AlarmsListPage(EquipmentGuid);
                    App.NavigationService.NavigateAsync(pageToNavigate, true);
                }
            });
        }
    }
}
