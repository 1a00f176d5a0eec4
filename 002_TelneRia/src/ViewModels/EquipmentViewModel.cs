/*
 * Loads equipment lists for one location or for all equipment, optionally with per-item news,
 * paging, a delayed search and owner filtering for customer-oriented companies. The constructors
 * and ReloadList drive a load through NextListPage, LoadNewsPage and AddEquipment, all sharing
 * eqFilter. The limit and offset in eqFilter carry paging state between calls. Each call to
 * getRequestId bumps _lastRequestId, so responses tagged with an older id are dropped after their
 * await. With news, the finished list is handed to customListNotifier; without news,
 * OnListItemAppearing fetches further pages. A small widget view model forwards a firmware-update
 * command.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.Equipment;
using Telneria.Services;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Navigation;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class EquipmentViewModel: BaseViewModel
    {
        public EquipmentFilter.Map eqFilter = new EquipmentFilter.Map();
        private static readonly int PAGE_SIZE = 20;

        public EquipmentViewModel(Location location)
        {
            this.location = location;
            this.eqFilter.locationGuid = location.core.guid;
            // ReloadList, called right below, overwrites this limit with PAGE_SIZE.
            eqFilter.limit = 40;
            EquipmentList = new ObservableCollection<EquipmentWithNews>();
            // A constructor cannot await, so the first page loads without being awaited. Because
            // withNews is false, the customListNotifier that this constructor leaves null is never
            // used.
            ReloadList(false, this.getRequestId(),false);
        }

        public EquipmentViewModel(Location location, CustomList<Tuple<ObservableCollection<EquipmentWithNews>, bool>> customListNotifier)
        {
            this.location = location;
            this.customListNotifier = customListNotifier;
            this.eqFilter.locationGuid = location.core.guid;
            eqFilter.limit = 10;
            EquipmentList = new ObservableCollection<EquipmentWithNews>();
            // This load runs with news, so completion is reported through customListNotifier
            // instead of enabling scroll paging.
            ReloadList(true, this.getRequestId(), false);
        }

        /// <summary>
        /// Location and the filter's locationGuid stay unset, and no load starts until ReloadList,
        /// NextListPage or SearchEquipment is called.
        /// </summary>
        public EquipmentViewModel()
        {
            eqFilter.limit = 40;
            EquipmentList = new ObservableCollection<EquipmentWithNews>();
        }

        private CustomList<Tuple<ObservableCollection<EquipmentWithNews>, bool>> customListNotifier { get; }
        public ObservableCollection<EquipmentWithNews> EquipmentList { get; set; }

        private Location location;
        public Location Location
        {
            get { return location; }
            set { SetValue(ref location, value); }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetValue(ref _isRefreshing, value); }
        }

        private bool _canLoadMore;
        public bool CanLoadMore
        {
            get { return _canLoadMore; }
            set { SetValue(ref _canLoadMore, value); }
        }

        private bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set { SetValue(ref _hasError, value); }
        }

        private bool _noEquipment;
        public bool NoEquipment
        {
            get => _noEquipment;
            set
            {
                _noEquipment = value;
                this.OnPropertyChanged();
            }
        }

        private string _error = string.Empty;
        public string Error
        {
            get { return _error; }
            set { SetValue(ref _error, value); }
        }


        #region ItemSelected

        internal void OnItemSelected(object sender, SelectedItemChangedEventArgs args, IEquipmentListViewModel parentModel = null)
        {
            if (args.SelectedItem == null)
            {
                return;
            }

            EquipmentWithNews e = (EquipmentWithNews) args.SelectedItem;
            this.OnItemSelected(e.equipment, parentModel);
        }

        public void OnItemSelected(Equipment e, IEquipmentListViewModel parentModel = null)
        {
            App.NavigationService.NavigateAsync(new EquipmentTabbedPage(e.core.guid, parentModel));
        }

        #endregion

        private int _lastRequestId = 0;

        /// <summary>
        /// Each call makes every earlier id stale. For example, once ids 1 and 2 have been issued,
        /// work tagged 1 is discarded by SearchEquipment, NextListPage and LoadNewsPage.
        /// </summary>
        public int getRequestId()
        {
            _lastRequestId++;
            return _lastRequestId;
        }

        public async void SearchEquipment(string text, bool withNews, bool allEquipment, int requestId)
        {
            this.EquipmentList.Clear();
            this.IsRefreshing = true;
            this.NoEquipment = false;

            await Task.Run(async () =>
           {
               await Task.Delay(2000);   // Wait for two seconds

               // This check gives debounce behaviour. If callers take ids 3 and 4 for two searches
               // within two seconds, the id-3 task wakes, sees that _lastRequestId is 4, and
               // returns, so only the last search reloads.
               if (requestId != this._lastRequestId)
               {
                   return;
               }
               else
               {
                   // The key is written only after the search survives the delay, so an abandoned
                   // search never changes the filter.
                   this.eqFilter.key = text;
                   // ReloadList changes the ObservableCollection and bound properties, so it is
                   // marshalled back to the UI thread from the background task.
                   Device.BeginInvokeOnMainThread(() => this.ReloadList(withNews, requestId, allEquipment));
               }
           });
        }

        /// <summary>
        /// These values are only stored and take effect on the next load.
        /// </summary>
        public void SetNearby(double latitude, double longitude, int radius)
        {
            this.eqFilter.latitude = latitude;
            this.eqFilter.longitude = longitude;
            this.eqFilter.radius = radius;
        }


        public async Task ReloadList(bool withNews, int requestId, bool allEquipment = false)
        {
            // Resetting limit and offset restarts paging at a first page of PAGE_SIZE items.
            this.eqFilter.limit = PAGE_SIZE;
            this.eqFilter.offset = 0;
            EquipmentList.Clear();
            await NextListPage(withNews,allEquipment, requestId);
        }

        private bool _allEquipment;

        public async Task NextListPage(bool withNews, bool allEquipment, int requestId)
        {
            HasError = false;
            IsRefreshing = true;
            // The flag is remembered so that OnListItemAppearing fetches later pages from the same
            // endpoint.
            this._allEquipment = allEquipment;

            ApiResponse<PagingList<Equipment>> response;

            if (allEquipment)
            {
                response = await ApiRepository.GetEquipment(eqFilter);
            }
            else
            { 
                response = await ApiRepository.GetLocationEquipment(eqFilter);
            }

            // A newer request issued during the await makes this response stale, and IsRefreshing
            // is left to that newer request.
            if (this._lastRequestId != requestId)
            {
                return;
            }

            if (response.Response != null)
            {
                // This removes items whose guid is in equipmentsToHide and, when hideDummies is
                // set, items with a dummy model. Filtering happens per page, so a page can hold
                // fewer than PAGE_SIZE items.
                response.Response.list.RemoveAll(
                    e =>
                    {
                        bool removed = false;
                        foreach (var item in this.eqFilter.equipmentsToHide)
                        {
                            removed = e.core.guid.Equals(item.guid);
                            if (removed)
                            {
                                break;
                            }
                        }

                        return removed || (this.eqFilter.hideDummies && e.core.model.dummy);
                    });
                LoadNewsPage(response.Response, withNews);
            }
            else
            {
                IsRefreshing = false;
                OnLoadEquipmentError(response.Error);
            }
        }

        /// <summary>
        /// Recurses: each call fetches news for list[index] and then calls itself with index + 1,
        /// so news requests run strictly one after another. With 3 items and news, calls 0 to 2 add
        /// items and call 3 finalizes the page.
        /// </summary>
        private async void LoadNewsPage(PagingList<Equipment> equipment, bool withNews, int index = 0)
        {
            if (!withNews || index >= equipment.list.Count)
            {
                if (!withNews)
                {
                    foreach (var item in equipment.list)
                    {
                        this.AddEquipment(new EquipmentWithNews(item, null));
                    }
                }
                else
                {
                    // Items were already added one by one. The bool is true only for the first
                    // page, because offset is advanced below.
                    this.customListNotifier.OnNotify(new Tuple<ObservableCollection<EquipmentWithNews>, bool>(EquipmentList, this.eqFilter.offset == 0));
                }


                IsRefreshing = false;

                if (EquipmentList.Count == 0)
                {
                    Error = TranslationHelper.Translate("generic_no_equipment");
                    NoEquipment = true;
                }

                // Scroll paging is only offered for loads without news, and only while the API
                // returns a next link.
                CanLoadMore = !withNews && equipment.links.next != null;

                // The shared offset advances after each finished page: 0, 20, 40 and so on.
                this.eqFilter.offset += PAGE_SIZE;

                return;
            }

            // The current id is read here, so any request issued while news loads stops the chain
            // at its next step.
            int requestId = this._lastRequestId;
            var response = await ApiRepository.GetEquipmentNews(equipment.list[index].core.guid);
            if (requestId != this._lastRequestId)
            {
                return;
            }
            if (response.Response != null)
            {
                this.AddEquipment(new EquipmentWithNews(equipment.list[index], response.Response));
                LoadNewsPage(equipment, withNews, index + 1);
            }
            else
            {
                // One failed news request ends the chain, and items already added stay in the
                // list.
                IsRefreshing = false;
                OnLoadEquipmentError(response.Error);
            }
        }

        /**
         * CONDICIONES: SI estoy logueado como customer, me tengo que saltear los que no sean MIOS o sean de mi customer
        */
        public void AddEquipment(EquipmentWithNews eq)
        {
            Company company = Authenticator.Get().LoggedUser.company;
            var parentGuid = Authenticator.Get().LoggedUser.company.ParentGuid;
            // An item is skipped only when its dataOwnerGuid differs from both owner guids. A null
            // guid on either side counts as a match, so when both guids are null nothing is
            // skipped.
            if (company.IsCustomerOriented())
            {
                string destinationLocationOwnerGuid = this.eqFilter.DestinationLocationOwnerGuid;
                bool differentFromDestination = destinationLocationOwnerGuid != null && !eq.equipment.core.dataOwnerGuid.Equals(destinationLocationOwnerGuid);

                string loggedUserOwnerGuid = this.eqFilter.LoggedUserOwnerGuid;
                bool differentFromLoggedUser = loggedUserOwnerGuid != null && !eq.equipment.core.dataOwnerGuid.Equals(loggedUserOwnerGuid);

                if (differentFromDestination && differentFromLoggedUser)
                {
                    return;
                }
            }
            EquipmentList.Add(eq);
        }

        private void OnLoadEquipmentError(ApiError apiError)
        {
            Error = TranslationHelper.Translate("generic_error");
            HasError = true;
        }

        public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsRefreshing)
            {
                return;
            }
            if (!CanLoadMore)
            {
                return;
            }

            EquipmentWithNews item = e.Item as EquipmentWithNews;
            int index = EquipmentList.IndexOf(item);

            // Only the last row appearing triggers a load, and only when no load is running and a
            // next page exists. The fresh id also cancels any search still waiting.
            if (EquipmentList.Count - 1 == index)
            {
                this.NextListPage(false, this._allEquipment, this.getRequestId());
            }
        }
    }

    /// <summary>
    /// Exposes OnUpdateCommand for binding. Executing it starts a firmware update on the given live
    /// view model with both flags false.
    /// </summary>
    public class FirmwareUpdateWidgetViewModel : BaseViewModel
    {
        public FirmwareUpdateWidgetViewModel(EquipmentLiveViewModel equipmentLiveViewModel)
        {
            this.EquipmentLiveViewModel = equipmentLiveViewModel;
            this.OnUpdateCommand = new Command(this.UpdateFirmware);
        }

        public Command OnUpdateCommand { get; set; }
        public string WidgetTitle { get; set; }
        public EquipmentLiveViewModel EquipmentLiveViewModel { get; set; }


        public void UpdateFirmware()
        {
            this.EquipmentLiveViewModel.StartFirmwareUpdate(false, false);
        }
        
    }
}
