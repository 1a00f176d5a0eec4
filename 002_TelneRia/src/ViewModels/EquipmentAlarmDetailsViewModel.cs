/*
 * Backs the detail screen for one alarm. FetchData loads the alarm by the guid given to the
 * constructor, then loads its equipment, and SetAlarmDetailPage copies both into bindable
 * properties. The three toggle commands select at most one action (close, create work order, add
 * note), and ManageAlarm later runs the selected action against the API, using NoteWorkOrder as
 * its text. Alarms whose type guid matches a fixed value are treated as geo misplacement and also
 * get a map image, a distance and commands to move the equipment or edit its site. Results and
 * errors reach the page by assigning MessageDialog, which broadcasts DialogTopic through
 * MessagingCenter.
 */
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages;
using Telneria.Pages.Equipment;
using Telneria.Pages.Locations;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;
using Telneria.ViewModels.LocationMovementProcess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class EquipmentAlarmDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Message name sent, with this view model as sender, whenever MessageDialog is assigned.
        /// </summary>
        public const string DialogTopic = "AlarmDetailPageDialog";
        private string _alarmTypeName = string.Empty;
        /// <summary>
        /// Compared with alarm.type.guid in SetAlarmDetailPage to decide whether the geo
        /// misplacement section is filled and shown.
        /// </summary>
        private readonly string _geoMisplacementAlarmType = "ce73f8ae-5293-11e8-b9a0-525400c5f801";
        /// <summary>
        /// Guid passed to the constructor; FetchData requests the alarm and deletes its stored
        /// notification by this value.
        /// </summary>
        private readonly string _alarmGuid;
        private Alarm _alarmSelected;
        private string _circleColor;
        private bool _differentTimeZone;
        private bool _error;
        /// <summary>
        /// Display flags copied from the loaded alarm by SetAlarmDetailPage; several derived
        /// visibility properties below read them.
        /// </summary>
        private bool _isClosableAlarm;
        private bool _isCreateWorkOrderEnable;
        private bool _isClosedAlarm;
        private bool _isInWorkAlarm;
        private bool _isOpenAlarm;
        private bool _isSeverityHigh;
        private bool _isSeverityUrgent;
        private bool _isSeverityWarning;
        private bool _isVisibleCircleColor;
        private string _locationAlarmDate;
        private string _noteWorkOrder = string.Empty;
        private string _parametersAlarmText = string.Empty;
        private string _phoneAlarmDate;
        /// <summary>
        /// Guid of the alarm currently shown, copied from the loaded alarm in SetAlarmDetailPage;
        /// the close, ignore, post and patch requests all target it rather than _alarmGuid.
        /// </summary>
        private string _sAlarmGuidSelected = string.Empty;
        private string _severityTextColor = string.Empty;
        private string _typeCategoryName = string.Empty;
        private string _typeDescription = string.Empty;
        private bool _isParametersAlarmPresent;
        private bool _showAlarmMamagementActivityIndicator;
        private ImageSource _geoMisplacementImage;
        private bool _showGeoMisplacementImage;
        private bool _showGeoMisplacementAlarmManagement;
        private bool _loaded;
        /// <summary>
        /// Estimated position of a geo misplacement alarm, assigned only for that alarm type;
        /// navigateToGeoMisplacementPage hands it to the movement process, so for other types it
        /// stays null.
        /// </summary>
        private GeoPosition _geoPositionToMovementProcess;
        private string _geoMisplacementDistance;

        public Command ToggleCloseAlarm { get; set; }
        public Command ToggleIgnoreAlarm { get; set; }
        public Command ToggleManageAlarm { get; set; }
        public Command ToggleAddNote { get; set; }
        public Command FixGeoMisplacement { get; set; }
        public Command FixGeoMisplacementAddress { get; set; }
        public bool Loaded { get => _loaded; set => SetValue(ref _loaded, value); }

        /// <summary>
        /// After any toggle method runs, at most one of these three flags is true, and
        /// ActionSelected records whether any of them is.
        /// </summary>
        private bool manageAlarmSelected;
        private bool closeAlarmSelected;
        private bool addNoteSelected;

        /// <summary>
        /// Only stores the guid and wires the commands; nothing is loaded until FetchData is
        /// awaited.
        /// </summary>
        public EquipmentAlarmDetailsViewModel(string guid)
        {
            _alarmGuid = guid;
            ToggleAddNote = new Command(toggleAddNote);
            ToggleManageAlarm = new Command(toggleManageAlarm);
            ToggleCloseAlarm = new Command(toggleCloseAlarm);
            ToggleIgnoreAlarm = new Command(ignoreAlarm);
            FixGeoMisplacement = new Command(navigateToGeoMisplacementPage);
            FixGeoMisplacementAddress = new Command(navigateToEditSiteDetails);
        }

        public Alarm Alarm
        {
            get => _alarmSelected;
            set
            {
                SetValue(ref _alarmSelected, value);
                // These properties are all computed from Alarm, so they are re-announced after
                // each assignment for bindings to read them again.
                OnPropertyChanged(nameof(HasNotes));
                OnPropertyChanged(nameof(Notes));
                OnPropertyChanged(nameof(AddNoteButtonVisible));
                OnPropertyChanged(nameof(IsCloseAlarmVisible));
                OnPropertyChanged(nameof(IsManageAlarmVisible));
                OnPropertyChanged(nameof(IsAddNoteVisible));
                OnPropertyChanged(nameof(ShowAlarmManagement));
                OnPropertyChanged(nameof(ShowGeoManageAlarm));
            }
        }

        public Equipment Equipment { get; set; }

        private MessageDialogModel _messageDialog;
        public MessageDialogModel MessageDialog { 
            get => _messageDialog;
            set
            {
                SetValue(ref _messageDialog, value);
                // Sent after SetValue so a subscriber to DialogTopic reads the new dialog from
                // MessageDialog; the message goes out on every assignment.
                MessagingCenter.Send(this, DialogTopic);
            }
        }

        public bool Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string CircleColor
        {
            get => _circleColor;
            set
            {
                _circleColor = value;
                OnPropertyChanged(nameof(CircleColor));
            }
        }
        public  bool IsCreateWorkOrderEnable
        {
            get => _isCreateWorkOrderEnable;
            set
            {
                _isCreateWorkOrderEnable = value;
                OnPropertyChanged(nameof(IsCreateWorkOrderEnable));
            }
        }

        public bool IsVisibleCircleColor
        {
            get => _isVisibleCircleColor;
            set
            {
                _isVisibleCircleColor = value;
                OnPropertyChanged(nameof(IsVisibleCircleColor));
            }
        }

        public bool IsClosedAlarm
        {
            get => _isClosedAlarm;
            set
            {
                _isClosedAlarm = value;
                OnPropertyChanged(nameof(IsClosedAlarm));
            }
        }

        public bool IsOpenAlarm
        {
            get => _isOpenAlarm;
            set
            {
                _isOpenAlarm = value;
                OnPropertyChanged(nameof(IsOpenAlarm));
            }
        }

        public bool IsInWorkAlarm
        {
            get => _isInWorkAlarm;
            set
            {
                _isInWorkAlarm = value;
                OnPropertyChanged(nameof(IsInWorkAlarm));
                OnPropertyChanged(nameof(HasNotes));
            }
        }

        public bool IsSeverityHigh
        {
            get => _isSeverityHigh;
            set
            {
                _isSeverityHigh = value;
                OnPropertyChanged(nameof(IsSeverityHigh));
            }
        }

        public bool IsSeverityUrgent
        {
            get => _isSeverityUrgent;
            set
            {
                _isSeverityUrgent = value;
                OnPropertyChanged(nameof(IsSeverityUrgent));
            }
        }

        public bool IsSeverityWarning
        {
            get => _isSeverityWarning;
            set
            {
                _isSeverityWarning = value;
                OnPropertyChanged(nameof(IsSeverityWarning));
            }
        }

        public bool IsClosableAlarm
        {
            get => _isClosableAlarm;
            set
            {
                _isClosableAlarm = value;
                OnPropertyChanged(nameof(IsClosableAlarm));
            }
        }

        public string PhoneAlarmDate
        {
            get => _phoneAlarmDate;
            set
            {
                _phoneAlarmDate = value;
                OnPropertyChanged(nameof(PhoneAlarmDate));
            }
        }

        public string LocationAlarmDate
        {
            get => _locationAlarmDate;
            set
            {
                _locationAlarmDate = value;
                OnPropertyChanged(nameof(LocationAlarmDate));
            }
        }

        public bool DifferentTimeZone
        {
            get => _differentTimeZone;
            set
            {
                _differentTimeZone = value;
                OnPropertyChanged(nameof(DifferentTimeZone));
            }
        }

        public string AlarmTypeName
        {
            get => _alarmTypeName;
            set
            {
                _alarmTypeName = value;
                OnPropertyChanged(nameof(AlarmTypeName));
            }
        }

        public string TypeCategoryName
        {
            get => _typeCategoryName;
            set
            {
                _typeCategoryName = value;
                OnPropertyChanged(nameof(TypeCategoryName));
            }
        }

        public string TypeDescription
        {
            get => _typeDescription;
            set
            {
                _typeDescription = value;
                OnPropertyChanged(nameof(TypeDescription));
            }
        }

        public bool ManageAlarmSelected
        {
            get => manageAlarmSelected;
            set
            {
                manageAlarmSelected = value;
                OnPropertyChanged(nameof(ManageAlarmSelected));
                // Both visibility properties are derived from the selection flags, so each
                // selection setter re-announces them.
                OnPropertyChanged(nameof(IsSaveButtonVisible));
                OnPropertyChanged(nameof(IsNoteEntryVisible));
            }
        }

        public bool CloseAlarmSelected
        {
            get => closeAlarmSelected;
            set
            {
                SetValue(ref closeAlarmSelected, value);
                OnPropertyChanged(nameof(IsSaveButtonVisible));
                OnPropertyChanged(nameof(IsNoteEntryVisible));
            }
        }

        public bool AddNoteSelected
        {
            get => addNoteSelected;
            set
            {
                SetValue(ref addNoteSelected, value);
                OnPropertyChanged(nameof(IsSaveButtonVisible));
                OnPropertyChanged(nameof(IsNoteEntryVisible));
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads: close selected, or manage selected, or
        /// the note is non-null and not blank. With only add-note selected and a note of "  ", the
        /// button stays hidden.
        /// </summary>
        public bool IsSaveButtonVisible => CloseAlarmSelected || ManageAlarmSelected ||  NoteWorkOrder != null && !NoteWorkOrder.Trim().Equals("");

        public string ParametersAlarmText
        {
            // Non-empty text is returned trimmed; null and empty strings are returned as stored.
            get => _parametersAlarmText != null && _parametersAlarmText.Length > 0 ? _parametersAlarmText.Trim() : _parametersAlarmText;
            set
            {
                _parametersAlarmText = value;
                OnPropertyChanged(nameof(ParametersAlarmText));
            }
        }

        public string SeverityTextColor
        {
            get => _severityTextColor;
            set
            {
                _severityTextColor = value;
                OnPropertyChanged(nameof(SeverityTextColor));
            }
        }

        public bool IsParametersAlarmPresent
        {
            get => _isParametersAlarmPresent;
            set
            {
                _isParametersAlarmPresent = value;
                OnPropertyChanged(nameof(IsParametersAlarmPresent));
            }
        }

        public string NoteWorkOrder
        {
            get => _noteWorkOrder;
            set
            {
                _noteWorkOrder = value;
                OnPropertyChanged(nameof(NoteWorkOrder));
                // The save button depends on the note text, so typing a note can reveal it while
                // only add-note is selected.
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        public bool ShowAlarmMamagementActivityIndicator
        {
            get => _showAlarmMamagementActivityIndicator;
            set
            {
                SetValue(ref _showAlarmMamagementActivityIndicator, value);
                // ShowAlarmManagement is false while the indicator is on, so it is re-announced
                // with it.
                OnPropertyChanged(nameof(ShowAlarmManagement));
            }
        }

        public bool IsNoteEntryVisible => CloseAlarmSelected || ManageAlarmSelected || AddNoteSelected;
        /// <summary>
        /// Needs a closable alarm whose work order exists and is not a dummy one according to
        /// IsDummy.
        /// </summary>
        public bool AddNoteButtonVisible => Alarm != null && IsClosableAlarm && Alarm.workOrder != null && !Alarm.workOrder.IsDummy();

        public ImageSource GeoMisplacementImage
        {
            get => _geoMisplacementImage;
            set
            {
                _geoMisplacementImage = value;
                OnPropertyChanged(nameof(GeoMisplacementImage));
            }
        }

        public bool ShowGeoMisplacement
        {
            get => _showGeoMisplacementImage;
            set
            {
                _showGeoMisplacementImage = value;
                OnPropertyChanged(nameof(ShowGeoMisplacement));
            }
        }

        /// <summary>
        /// Combines the move permission with the logged-in user's company not being customer
        /// oriented; Authenticator.Get() is called on every read.
        /// </summary>
        public bool ShowGeoMoveEquipment => PermissionsService.Equipment.HasPermissionToMove && 
            !Services.Data.RestApi.network.Authenticator.Get().LoggedUser.company.IsCustomerOriented();

        public bool ShowGeoUpdateAddress => PermissionsService.Locations.HasPermissionForContactsEdit;
        /// <summary>
        /// True when no work order is attached and the alarm is closable; a null Alarm also yields
        /// a null work order here.
        /// </summary>
        public bool ShowGeoManageAlarm => Alarm?.workOrder == null && IsClosableAlarm;
        public bool ShowGeoMisplacementAlarmManagement
        {
            get => _showGeoMisplacementAlarmManagement;
            set => SetValue(ref _showGeoMisplacementAlarmManagement, value);
        }

        public string GeoMisplacementDistance
        {
            get => _geoMisplacementDistance;
            set
            {
                _geoMisplacementDistance = value;
                OnPropertyChanged(nameof(GeoMisplacementDistance));
            }
        }

        /// <summary>
        /// With a dummy work order, only activities whose typeGuid equals Note.NOTE_ACTION_GUID are
        /// returned, in a new list; otherwise the work order's own activities list is returned as
        /// the same object.
        /// </summary>
        public List<Note> Notes
        {
            get
            {
                List<Note> onlyWorkorderDoneNotes = new List<Note>();
                // HasNotes guarantees that Alarm, its work order and a non-empty activities list
                // exist before they are dereferenced below.
                if (!HasNotes) return onlyWorkorderDoneNotes;
                List<Note> notes = Alarm.workOrder.activities;
                
                if (Alarm != null && Alarm.workOrder != null && Alarm.workOrder.IsDummy()) 
                {
                    foreach(Note n in notes)
                    {
                        if (Note.NOTE_ACTION_GUID.Equals(n.typeGuid))
                            onlyWorkorderDoneNotes.Add(n);
                    }
                    return onlyWorkorderDoneNotes;
                } 
                else
                {
                    return notes;
                }
            }
        }
        /// <summary>
        /// Null-checked at each level; an empty activities list counts as no notes.
        /// </summary>
        public bool HasNotes => Alarm != null && Alarm.workOrder != null && Alarm.workOrder.activities != null && Alarm.workOrder.activities.Count > 0;

        private bool actionSelected;
        /// <summary>
        /// Set by the toggle methods and Cancel; the three action button visibilities and
        /// ActionTitle depend on it.
        /// </summary>
        public bool ActionSelected
        {
            get => actionSelected;
            set
            {
                SetValue(ref actionSelected, value);
                OnPropertyChanged(nameof(IsCloseAlarmVisible));
                OnPropertyChanged(nameof(IsManageAlarmVisible));
                OnPropertyChanged(nameof(IsAddNoteVisible));
                OnPropertyChanged(nameof(ActionTitle));
            }
        }

        public bool IsAddNoteVisible => AddNoteButtonVisible && !ActionSelected;
        public bool IsManageAlarmVisible => IsCreateWorkOrderEnable && !ActionSelected;
        public bool IsCloseAlarmVisible => IsClosableAlarm && !ActionSelected;

        /// <summary>
        /// Checked in priority order. A geo misplacement alarm always gets the resolution title;
        /// next comes the case with no selection, then the selected action. Add-note and the final
        /// fallback share the disclaimer text.
        /// </summary>
        public string ActionTitle
        {
            get
            {
                if (ShowGeoMisplacement)
                {
                    return TranslationHelper.Translate("generic_alarm_resolution");

                } else if (!ActionSelected)
                {
                    return TranslationHelper.Translate("generic_close_alarm_disclaimer");
                }
                else
                {
                    if (CloseAlarmSelected)
                    {
                        return TranslationHelper.Translate("generic_close_alarm");
                    }
                    else if (ManageAlarmSelected)
                    {
                        return TranslationHelper.Translate("generic_create_work_order");
                    }
                    else if (AddNoteSelected)
                    {
                        return TranslationHelper.Translate("generic_close_alarm_disclaimer");
                    }
                }
                return TranslationHelper.Translate("generic_close_alarm_disclaimer"); //Default in case everything is false
            }
        }

        /// <summary>
        /// Hidden while a request runs, even when some action button would otherwise be visible.
        /// </summary>
        public bool ShowAlarmManagement => (IsAddNoteVisible || IsManageAlarmVisible || IsCloseAlarmVisible) && !ShowAlarmMamagementActivityIndicator; 

        /// <summary>
        /// Runs from FixGeoMisplacementAddress. It loads the equipment's site location, opens its
        /// contacts page on success and clears the indicator on both outcomes, with no message on
        /// failure.
        /// </summary>
        private async void navigateToEditSiteDetails()
        {
            if (Equipment != null)
            {
                ShowAlarmMamagementActivityIndicator = true;
                // Reads the location guid through installation, plant and location, so all of them
                // must be present.
                var response = await ApiRepository.GetLocation(Equipment.equipmentInstallation.plant.location.guid);
                if (response.Error == null)
                {
                    var location = new LocationViewModel(response.Response, null, null);
                    await App.NavigationService.NavigateAsync(new LocationContactsPage(location), true);
                }
                ShowAlarmMamagementActivityIndicator = false;
            }
        }

        /// <summary>
        /// The third argument true is what separates this call from the close request in
        /// ManageAlarm, which passes false; both send the current note for the selected alarm guid.
        /// </summary>
        private async void ignoreAlarm()
        {
            ShowAlarmMamagementActivityIndicator = true;
            var response = await ApiRepository.CloseAlarm(_sAlarmGuidSelected, _noteWorkOrder, true);
            ShowAlarmMamagementActivityIndicator = false;
            if (response.Error != null)
            {
                // The yes action runs ignoreAlarm again, so the dialog works as a retry prompt; no
                // just closes it.
                MessageDialog = new MessageDialogModel("alarm_ignore_failed_title", "alarm_ignore_failed_message")
                {
                    Actions = new List<MessageAction>() {
                        new MessageAction("generic_yes", ignoreAlarm),
                        new MessageAction("generic_no", () => {}),
                    }
                };
            }
            else
            {
                // Reloads before showing the success dialog so the page behind it shows the
                // updated alarm state.
                await FetchData();
                MessageDialog = new MessageDialogModel("generic_success", "alarm_ignore_success_message")
                {
                    Actions = new List<MessageAction>() {
                        new MessageAction("generic_ok", () => {}),
                    }
                };
            }
        }

        /// <summary>
        /// Runs from FixGeoMisplacement and does nothing when FetchData could not load the
        /// equipment.
        /// </summary>
        private void navigateToGeoMisplacementPage()
        {
            if (Equipment != null)
            {
                MovementProcessViewModel vm = new MovementProcessViewModel(Equipment, _geoPositionToMovementProcess);
                vm.Next(null, true);
            }
        }

        #region Load Data
        public async Task FetchData()
        {
            //This new approach is just to solve the problem of loading the equipment guid within the alarm. On this request you don't have the
            //information and it's necessary to execute other request to get's the equipment. It's a dirty fix and won't be used after the
            //api being fixed.
            var response = await ApiRepository.GetAlarmDetails(_alarmGuid);
            // Error reflects only the alarm request. Loaded is false while the requests run and is
            // set true afterwards, even when the alarm could not be loaded.
            Error = response.Error != null;
            Loaded = false;
            if (response.Response != null)
            {
                var equipmentDetailResponse = await ApiRepository.GetEquipment(response.Response.equipmentGuid);
                // If the equipment request fails, the single-argument overload runs, so Equipment,
                // the geo flags and the map keep their previous values (null or false on a first
                // load).
                if (equipmentDetailResponse.Response != null)
                {
                    SetAlarmDetailPage(response.Response, equipmentDetailResponse.Response);
                }
                else
                {
                    SetAlarmDetailPage(response.Response);
                }
                // Removes the locally stored notification for this alarm once its details have
                // been received.
                App.Database.DeleteAlarmNotification(_alarmGuid);
            }
            Loaded = true;
        }

        #region Geo Misplacement
        private void SetAlarmDetailPage(Alarm alarmResponse, Equipment equipmentResponse)
        {
            if (alarmResponse.type.guid == _geoMisplacementAlarmType)
            {
                ShowGeoMisplacement = true;
                ShowGeoMisplacementAlarmManagement = alarmResponse.workOrder == null && alarmResponse.closureDate == null; //Cannot close a geo misplacement alarm with a workorder created on same alarm.
                // InvariantCulture keeps a dot as decimal separator whatever the device locale, so
                // 45.5 goes into the map URL as 45.5 and not 45,5.
                var estimatedLatitude = alarmResponse.estimatedPosition.latitude.ToString(CultureInfo.InvariantCulture);
                var estimatedLongitude = alarmResponse.estimatedPosition.longitude.ToString(CultureInfo.InvariantCulture);
                var locationLatitude = equipmentResponse.equipmentInstallation.plant.location.geoPosition.latitude.ToString(CultureInfo.InvariantCulture);
                var locationLongitude = equipmentResponse.equipmentInstallation.plant.location.geoPosition.longitude.ToString(CultureInfo.InvariantCulture);
                _geoPositionToMovementProcess = new GeoPosition(alarmResponse.estimatedPosition.latitude, alarmResponse.estimatedPosition.longitude, 0);
                // The format string receives the estimated position, then the site position, then
                // the key, in that order.
                GeoMisplacementImage = string.Format(GeolocationHelper.GMapsUrl.PATH_WITH_MARKERS, estimatedLatitude, estimatedLongitude,
                    locationLatitude, locationLongitude, GeolocationHelper.GMapsUrl.GOOGLE_STATIC_MAPS_KEY);
                // Distance between the estimated position and the position stored for the
                // equipment's site; the label below shows it as km.
                double distance= GeolocationHelper.HaversineDistance(new Location(alarmResponse.estimatedPosition.latitude, alarmResponse.estimatedPosition.longitude), 
                    new Location(equipmentResponse.equipmentInstallation.plant.location.geoPosition.latitude, equipmentResponse.equipmentInstallation.plant.location.geoPosition.longitude), false);
                // 0.## keeps up to two decimals and drops trailing zeros, using the current
                // culture's separator: 3.14159 gives "3.14 km", 2.5 gives "2.5 km" and 2 gives "2
                // km".
                GeoMisplacementDistance = string.Format("{0:0.##} km", distance);
            } 
            else
            {
                ShowGeoMisplacement = false;
                ShowGeoMisplacementAlarmManagement = false;
            }
            // Equipment is assigned before the general overload runs, so the commands that need it
            // work as soon as the page is filled.
            Equipment = equipmentResponse;
            SetAlarmDetailPage(alarmResponse);
        }
        #endregion

        /// <summary>
        /// Copies display values from the alarm and resets every action selection to false. Alarm
        /// is assigned last so that the derived properties it re-announces are computed from flags
        /// already updated, such as IsClosableAlarm.
        /// </summary>
        public void SetAlarmDetailPage(Alarm alarm)
        {
            CircleColor = alarm.CircleColor;
            IsVisibleCircleColor = true;
            // A work order can be created only for an alarm that has neither a work order nor a
            // closure date.
            IsCreateWorkOrderEnable = alarm.workOrder == null && alarm.closureDate == null;       
            IsClosedAlarm = alarm.IsClosedAlarm;
            IsOpenAlarm = alarm.IsOpenAlarm;
            IsInWorkAlarm = alarm.IsInWorkAlarm;
            IsSeverityWarning = alarm.IsSeverityWarning;
            IsSeverityUrgent = alarm.IsSeverityUrgent;
            IsSeverityHigh = alarm.IsSeverityHigh;
            // The last signal date is parsed with its zone and formatted for the phone;
            // LocationAlarmDate falls back to an empty string when DateAlarm is null.
            PhoneAlarmDate = DateUtils.FormatDateWithTime(DateUtils.ParseZoned(alarm.lastSignalDate), false, true);
            LocationAlarmDate = alarm.DateAlarm ?? "";
            DifferentTimeZone = alarm.DifferentTimeZone;
            AlarmTypeName = alarm.AlarmTypeName;
            TypeCategoryName = alarm.type.categoryName;
            TypeDescription = alarm.TypeDescription;
            IsClosableAlarm = alarm.IsClosableAlarm;
            // Kept for every later API call on this alarm.
            _sAlarmGuidSelected = alarm.guid;
            ParametersAlarmText = alarm.ParametersAlarmText;
            SeverityTextColor = alarm.SeverityTextColor;
            IsParametersAlarmPresent = alarm.IsParametersAlarmPresent;
            CloseAlarmSelected = false;
            ManageAlarmSelected = false;
            AddNoteSelected = false;
            ActionSelected = false;
            Alarm = alarm;
        }

        /// <summary>
        /// Runs the chosen action. Close sends the note with the ignore flag false and shows a
        /// dialog only on success; manage creates a work order. Otherwise a non-blank note becomes
        /// a new work order when the alarm has none, or is appended to the existing one. Returns
        /// false only when a request fails; a blank note with nothing selected makes no request and
        /// returns true.
        /// </summary>
        public async Task<bool> ManageAlarm()
        {
            if (CloseAlarmSelected)
            {
                ShowAlarmMamagementActivityIndicator = true;
                var response = await ApiRepository.CloseAlarm(_sAlarmGuidSelected, NoteWorkOrder, false);
                ShowAlarmMamagementActivityIndicator = false;
                if (response.Error == null)
                {
                    MessageDialog = new MessageDialogModel("generic_success", "alarm_close_success_message")
                    {
                        Actions = new List<MessageAction>() {
                            new MessageAction("generic_ok", () => {}),
                        }
                    };
                }
                return response.Error == null;
            } 
            else if (ManageAlarmSelected)
            {
                return await postWorkOrder(NoteWorkOrder);
            }
            else
            { 
                if (NoteWorkOrder != null && !NoteWorkOrder.Trim().Equals(""))
                {
                    // Reads _alarmSelected, the same field behind Alarm.
                    if (_alarmSelected.workOrder == null)
                    {
                        return await postWorkOrder(NoteWorkOrder);
                    }
                    else
                    {
                        return await patchWorkOrder(NoteWorkOrder);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A null or blank note leaves the creator's note unset, so the work order is created
        /// without one.
        /// </summary>
        private async Task<bool> postWorkOrder(string Notes)
        {
            WorkorderCreator workorderCreator = new WorkorderCreator();

            if (Notes != null && !Notes.Trim().Equals(""))
            {
                workorderCreator.note = Notes;
            }

            var response = await ApiRepository.PostAlarmWorkOrder(_sAlarmGuidSelected, workorderCreator);
            return response.Error == null;
        }

        private async Task<bool> patchWorkOrder(string Notes)
        {
            var jsonPatch = new JsonPatch();
            // A JSON Patch add on /activities/- appends the note as a new last element of the work
            // order's activities array.
            jsonPatch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.ADD, "/activities/-", Notes));
            var response = await ApiRepository.PatchAlarmWorkorder(_sAlarmGuidSelected, jsonPatch);
            return response.Error == null;
        }
        #endregion

        /// <summary>
        /// Flips manage and clears the other two, so pressing the same button twice deselects it.
        /// ActionSelected is recomputed last: manage going from false to true gives ActionSelected
        /// true, and true to false gives false.
        /// </summary>
        private void toggleManageAlarm()
        {
            ManageAlarmSelected = !ManageAlarmSelected;
            CloseAlarmSelected = false;
            AddNoteSelected = false;
            ActionSelected = CloseAlarmSelected || AddNoteSelected || ManageAlarmSelected;
        }

        /// <summary>
        /// Same pattern as toggleManageAlarm, flipping add-note instead.
        /// </summary>
        private void toggleAddNote()
        {
            AddNoteSelected = !AddNoteSelected;
            ManageAlarmSelected = false;
            CloseAlarmSelected = false;
            ActionSelected = CloseAlarmSelected || AddNoteSelected || ManageAlarmSelected;
        }

        /// <summary>
        /// Same pattern as toggleManageAlarm, flipping close instead.
        /// </summary>
        private void toggleCloseAlarm()
        {
            CloseAlarmSelected = !CloseAlarmSelected;
            AddNoteSelected = false;
            ManageAlarmSelected = false;
            ActionSelected = CloseAlarmSelected || AddNoteSelected || ManageAlarmSelected;
        }

        /// <summary>
        /// Clears the note and every selection, returning the action area to its starting state.
        /// </summary>
        public void Cancel()
        {
            NoteWorkOrder = "";
            CloseAlarmSelected = false;
            ManageAlarmSelected = false;
            AddNoteSelected = false;
            ActionSelected = false;
        }
    }
}
