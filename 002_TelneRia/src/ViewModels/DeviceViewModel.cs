/*
 * Loads devices page by page into an observable list that a UI list binds to. ReloadList resets
 * the shared filter's paging, clears the list, waits two seconds off the main thread and then
 * calls NextListPage on the main thread. NextListPage fetches one page with that filter, appends
 * the items, advances the offset and sets CanLoadMore from the response's next link. A counter of
 * request ids lets a page response be dropped when a newer request was issued while it was in
 * flight. OnListItemAppearing asks for the next page when the last item scrolls into view.
 */
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System;
using Xamarin.Forms;
using Telneria.Helpers;
using Telneria.Models.Api.Filters;

namespace Telneria.ViewModels
{
    public class DeviceViewModel : BaseViewModel
    {

        /// <summary>
        /// Sent as the page limit and added to the offset after each successful page, so offsets
        /// run 0, 40, 80.
        /// </summary>
        private static readonly int PAGE_SIZE = 40;

        private bool _canLoadMore = false;
        private bool _isRefreshing = false;
        private int lastRequestId = 0;
        private string _error = string.Empty;
        /// <summary>
        /// Shared, mutated in place: SetFilter writes code, ReloadList and NextListPage write limit
        /// and offset, so a later reload picks up the current code.
        /// </summary>
        public DevicesFilter filter = new DevicesFilter();
        public DeviceViewModel()
        {
            DevicesList = new ObservableCollection<TelemetryDevice>();
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        public bool CanLoadMore
        {
            get => _canLoadMore;
            set => SetValue(ref _canLoadMore, value);
        }
		
        public bool HasError => !string.IsNullOrEmpty(_error);

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        public ObservableCollection<TelemetryDevice> DevicesList { get; set; }

        /// <summary>
        /// Incrementing before returning yields ids 1, 2, 3 and makes every earlier id stale.
        /// </summary>
        public int getRequestId()
        {
            lastRequestId++;
            return lastRequestId;
        }

        public async void ReloadList(int requestId)
        {
            IsRefreshing = true;

            filter.limit = PAGE_SIZE;
            filter.offset = 0;
            DevicesList.Clear();
            // The delay runs in a background task; NextListPage is then dispatched to the main
            // thread.
            await Task.Run(async () => {
                await Task.Delay(2000);
                Device.BeginInvokeOnMainThread(() => NextListPage(requestId));
            });
        }

        public async void NextListPage(int requestId)
        {
            ClearErrors();

            IsRefreshing = true;

            var deviceResponse = await ApiRepository.GetDevices(filter);

            // If this call holds id 3 but lastRequestId is now 4, the response is discarded
            // without touching the list, offset or IsRefreshing.
            if (requestId != lastRequestId)
                return;

            if (deviceResponse.Response != null)
            {
                foreach (var item in deviceResponse.Response.list)
                {
                    DevicesList.Add(item);
                }
                // A missing next link marks the last page and stops further loads.
                CanLoadMore = deviceResponse.Response.links.next != null;

				SetNoResultFound();
                // Offset moves only on success, so a failed page is asked for again at the same
                // offset.
                filter.offset += PAGE_SIZE;
                IsRefreshing = false;
            }
            else
            {
                IsRefreshing = false;
                OnListError(deviceResponse.Error);
            }
        }

        void SetNoResultFound()
        {
            // The no-device message shows only after the last page has loaded with an empty list.
            if (!CanLoadMore && DevicesList.Count == 0)
            {
				Error = TranslationHelper.Translate("generic_no_device");
            }
        }

        void OnListError(ApiError apiError)
        {
            // The error details are not used; every failure shows the generic message.
            Error = TranslationHelper.Translate("generic_error");
        }

        void ClearErrors()
        {
            Error = null;
        }

        public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // Stops overlapping loads while a page is in flight and once the last page is reached.
            if (IsRefreshing || !CanLoadMore)
                return;

            var item = e.Item as TelemetryDevice;
            // With 40 items, the item at index 39 appearing triggers the next page.
            if (DevicesList.Count - 1 == DevicesList.IndexOf(item))
            {
                NextListPage(getRequestId());
            }
        }

        public void SetFilter(string text)
        {
            // Only stores the code; the list is not reloaded here.
            if (string.Equals(text, filter.code)) return;
            filter.code = text;
        }
    }
}
