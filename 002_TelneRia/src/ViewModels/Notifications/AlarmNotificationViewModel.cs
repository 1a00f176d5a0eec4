/*
 * Loads and exposes the alarm, equipment and location behind one alarm notification. Load clears
 * both loaded flags and then runs a background task. That task fetches the alarm, then the
 * equipment and its location, and last deletes the stored notification for that alarm from the
 * local database. Each fetch applies its property updates on the main thread. Loaded becomes true
 * only once both flags are set. The equipment step calls view.RenderEquipment, so view must be
 * assigned before Load runs.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using System.Threading.Tasks;
using Telneria.Pages.NotificationsCenter;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Notifications.NotificationTypes;
using Xamarin.Forms;

namespace Telneria.ViewModels.Notifications
{
    public class AlarmNotificationViewModel : NotificationViewModel
    {
        private Alarm _alarm;
        private Equipment _equipment;
        private Location _location;
        private bool alarmLoaded;

        private readonly AlarmNotificationData Data;
        private bool equipmentLoaded;

        public AlarmNotificationView view;

        public AlarmNotificationViewModel(AlarmNotificationData data)
        {
            Data = data;
        }

        public bool AlarmLoaded
        {
            get => alarmLoaded;
            set
            {
                SetValue(ref alarmLoaded, value);
                // Loaded is computed from both flags, so its change notice is raised by hand here
                // and in EquipmentLoaded.
                OnPropertyChanged("Loaded");
            }
        }

        public bool EquipmentLoaded
        {
            get => equipmentLoaded;
            set
            {
                SetValue(ref equipmentLoaded, value);
                OnPropertyChanged("Loaded");
            }
        }

        public bool Loaded => AlarmLoaded && EquipmentLoaded;

        public Equipment Equipment
        {
            get => _equipment;
            set
            {
                SetValue(ref _equipment, value);
                // HasEquipment is derived from Equipment, so bindings need this extra notice;
                // HasAlarm is handled the same way in the Alarm setter.
                OnPropertyChanged("HasEquipment");
            }
        }

        public Location Location
        {
            get => _location;
            set => SetValue(ref _location, value);
        }

        public Alarm Alarm
        {
            get => _alarm;
            set
            {
                SetValue(ref _alarm, value);
                OnPropertyChanged("HasAlarm");
            }
        }


        public bool HasAlarm => Alarm != null;

        public bool HasEquipment => Equipment != null;

        public override string Title
        {
            get => TranslationHelper.Translate("generic_alarm_notification");
            // The title always comes from the translation, and assignments are ignored.
            set { }
        }

        public override void Load()
        {
            AlarmLoaded = false;
            EquipmentLoaded = false;

            // Runs off the calling thread. The database delete is reached only after both loads
            // have returned.
            Task.Run(async () =>
            {
                await LoadAlarm();
                await LoadEquipment();
                App.Database.DeleteAlarmNotification(Data.AlarmGuid);
            });
        }

        public override void Reload()
        {
            Load();
        }

        public async Task LoadAlarm()
        {
            var alarmResponse = await ApiRepository.GetAlarmDetails(Data.AlarmGuid);

            Device.BeginInvokeOnMainThread(() =>
            {
                if (alarmResponse.Error == null)
                    Alarm = alarmResponse.Response;
                // Set even when the request failed, so a failed alarm still counts as loaded. In
                // that case Alarm keeps its previous value.
                AlarmLoaded = true;
            });
        }

        public async Task LoadEquipment()
        {
            var equipmentResponse = await ApiRepository.GetEquipment(Data.EquipmentGuid);
            if (equipmentResponse.Error == null)
            {
                // The location is looked up only when the equipment request succeeded. Unlike
                // Equipment, it is assigned here without switching to the main thread.
                var locationResponse =
                    await ApiRepository.GetLocation(equipmentResponse.Response.equipmentInstallation.plant.location
                        .guid);
                if (locationResponse.Error == null)
                    Location = locationResponse.Response;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (equipmentResponse.Error == null)
                {
                    Equipment = equipmentResponse.Response;
                    view.RenderEquipment(Equipment);
                }

                EquipmentLoaded = true;
            });
        }
    }
}
