/*
 * Shows the alarms of one equipment as a paged list, filtered through an AlarmsFiltersViewModel
 * built for the same equipment guid. InitLists loads the title and makes sure a server-side filter
 * exists. ReloadList then clears the list, and NextListPage fetches pages of 20 by offset.
 * OnListItemAppearing asks for the next page when the last item appears, and OnItemSelectedAsync
 * opens the detail page of the tapped alarm.
 */
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Pages;
using Telneria.Pages.Equipment;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Telneria.Pages.Equipment.AlarmsList;
using Telneria.Services.Data.RestApi;
using Telneria.Pages.Equipment.AlarmDetails;

namespace Telneria.ViewModels
{
    public class EquipmentAlarmsViewModel : BaseViewModel
    {
        bool _canLoadMore;
        readonly string _equipmentGuid;
        bool _hasAlarm;
        bool _hasError;
        bool _hasNoAlarm;
        /// <summary>
        /// Blocks a second navigation while one started by OnItemSelectedAsync is still pending.
        /// </summary>
        bool _isInElaboration;
        /// <summary>
        /// True while a page request runs; OnListItemAppearing checks it to avoid overlapping
        /// requests.
        /// </summary>
        bool _isLoadingPage;
        bool _isRefreshing;
        bool _noResults;
        /// <summary>
        /// Offset of the next page to request; ReloadList resets it and each successful page
        /// advances it by the page size.
        /// </summary>
        int _offset;
        string _alarmsListTitle = string.Empty;
        string _error = string.Empty;
        string _filterImage = "ic_action_filter_white";
        public EquipmentAlarmsViewModel(string guid)
        {
            _equipmentGuid = guid;
            AlarmList = new ObservableCollection<Alarm>();

            AlarmsFiltersViewModel = new AlarmsFiltersViewModel(_equipmentGuid);
        }
        public string FilterImage
        {
            get => _filterImage;
            set
            {
                _filterImage = value;
                OnPropertyChanged(nameof(FilterImage));
            }
        }

        public bool CanLoadMore
        {
            get => _canLoadMore;
            set
            {
                _canLoadMore = value;
                OnPropertyChanged(nameof(CanLoadMore));
            }
        }

        public bool NoResults
        {
            get => _noResults;
            set
            {
                _noResults = value;
                OnPropertyChanged(nameof(NoResults));
            }
        }

        public bool HasAlarm
        {
            get => _hasAlarm;
            set
            {
                _hasAlarm = value;
                OnPropertyChanged(nameof(HasAlarm));
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string AlarmsListTitle
        {
            get => _alarmsListTitle;
            set
            {
                _alarmsListTitle = value;
                OnPropertyChanged(nameof(AlarmsListTitle));
            }
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public ObservableCollection<Alarm> AlarmList { get; set; }

        public AlarmsFiltersViewModel AlarmsFiltersViewModel { get; set; }

        public bool HasNoAlarm
        {
            get => _hasNoAlarm;
            set
            {
                _hasNoAlarm = value;
                OnPropertyChanged(nameof(HasNoAlarm));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public async Task InitLists()
        {
            // Not awaited, since it is async void, so the title request runs alongside the list
            // loading.
            LoadAlarmsListTitle();
            // A filter without a guid is treated like no filter, and one is created first.
            if (AlarmsFiltersViewModel.AlarmFilter == null || AlarmsFiltersViewModel.AlarmFilter?.guid == null)
            {
                await AlarmsFiltersViewModel.CreateFilter();
            }
            // Passing false makes this first load set IsRefreshing to true.
            await ReloadList(false);
        }

        public async Task ReloadList(bool bottomRefresh = true)
        {
            AlarmList.Clear();
            _offset = 0;
            await NextListPage(bottomRefresh);
        }

        public async Task NextListPage(bool bottomRefresh = true)
        {
            const int pageSize = 20;
            HasError = false;
            // A load triggered at the bottom leaves IsRefreshing false; a full reload sets it
            // true.
            IsRefreshing = !bottomRefresh;
            _isLoadingPage = true;
            HasNoAlarm = false;
            HasAlarm = false;

            // Checked again here because NextListPage is also called directly, not only after
            // InitLists.
            if (AlarmsFiltersViewModel.AlarmFilter?.guid == null)
            {
                await AlarmsFiltersViewModel.CreateFilter();
            }

            var response = await ApiRepository.GetEquipmentAlarms(_equipmentGuid, AlarmsFiltersViewModel.AlarmFilter
                .guid, pageSize, _offset);
            if (response.Response != null)
            {
                // HasNoAlarm uses the server total, not the page contents, so later pages do not
                // flip it.
                HasNoAlarm = response.Response.total == 0;
                HasAlarm = !HasNoAlarm;

                foreach (Alarm alarm in response.Response.list)
                {
                    AlarmList.Add(alarm);
                }
                // More pages exist only when the response carries a next link.
                CanLoadMore = response.Response.links != null && response.Response.links.next != null;
                NoResults = !CanLoadMore && AlarmList.Count == 0;

                // Advances by the full page size even after a short last page, so offsets go 0,
                // 20, 40.
                _offset += pageSize;
                IsRefreshing = false;
                _isLoadingPage = false;
            }
            else
            {
                // On failure the offset is unchanged, so the next call asks for the same page
                // again.
                IsRefreshing = false;
                _isLoadingPage = false;
                Error = TranslationHelper.Translate("generic_error");
                HasError = true;
            }
        }

        public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips while a request runs or when no next page exists.
            if (IsRefreshing || _isLoadingPage || !CanLoadMore)
            {
                return;
            }

            Alarm alarm = e.Item as Alarm;
            int index = AlarmList.IndexOf(alarm);

            // Only the last item in the list triggers the next page, and that call is not awaited.
            if (AlarmList.Count - 1 == index)
            {
                NextListPage();
            }
        }

        public async Task OnItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            // The flag inside keeps a second tap from opening another detail page until the first
            // navigation finishes.
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (_isInElaboration) return;
                _isInElaboration = true;
                var page = new AlarmDetailsPage((e.SelectedItem as Alarm).guid);
                await App.NavigationService.NavigateAsync(page, true);
                _isInElaboration = false;
            });
        }

        public void SetFilterIcon()
        {
            if (AlarmsFiltersViewModel.HasFilterApplied)
            {
                FilterImage = "ic_action_filter_white_active";
            }
            else
            {
                FilterImage = "ic_action_filter_white";
            }
        }

        private async void LoadAlarmsListTitle()
        {
            ApiResponse<Models.Api.EquipmentModels.Equipment> response = await ApiRepository.GetEquipment(_equipmentGuid);
            if (response.Response != null)
            {
                // Uses the equipment's title followed by the translated word; without the
                // equipment, only the translated word is shown.
                AlarmsListTitle = response.Response.core.TitleAlarmList + " " + TranslationHelper.Translate("generic_alarms");
            } else
            {
                AlarmsListTitle = TranslationHelper.Translate("generic_alarms");
            }
        }
    }
}
