/*
 * Loads nearby locations ranked by the productivity filter and exposes them as list items.
 * FetchLocations builds a map filter from the current position, the filter's radius in kilometres
 * and a rank from BuildLocationRank. It then pages through the API in blocks of 100, calling
 * itself until no next link is returned. FetchGuid posts the same position, radius and rank as a
 * location filter and returns its guid. DeleteLocation removes one location and goes back one page
 * on success.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MR.Gestures;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Templates.ValbeVan;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Globalization;
using Xamarin.Forms;

namespace Telneria.ViewModels.Productivity
{
    public sealed class ProductivityViewModel : StatedUiElement
    {
        private const int LocationRequestItemsLimit = 100;
        private bool _hasLocation;
        private ObservableCollection<ProductivityListItemViewModel> _listItems;

        private bool _popUpOpened;

        public ProductivityViewModel()
        {
            HasLocations = false;
        }

        public bool HasLocations
        {
            get => _hasLocation;
            set
            {
                _hasLocation = value;
                OnPropertyChanged("HasLocations");
            }
        }

        public bool IsRefreshing { get; private set; }
        public bool CanLoadMore { get; private set; }

        public ObservableCollection<ProductivityListItemViewModel> ListItems
        {
            get => _listItems;
            set
            {
                _listItems = value;
                OnPropertyChanged("ListItems");
            }
        }

        public async Task<bool> FetchLocations(int offset, string filterGuid, ProductivityFilterEventArgs args)
        {
            var latitude = GeolocationHelper.MyPosition.Latitude;
            var longitude = GeolocationHelper.MyPosition.Longitude;

            // An offset of 0 starts a fresh list. Later offsets append to what is already there,
            // and the recursive calls rely on that.
            if (ListItems == null)
                ListItems = new ObservableCollection<ProductivityListItemViewModel>();
            else if (offset == 0)
                ListItems.Clear();

            var sort = new Sort();
            var filter = new LocationFilter.Map
            {
                latitude = latitude,
                longitude = longitude,
                radius = args.RadiusInKm,
                filterGuid = filterGuid,
                offset = offset,
                limit = LocationRequestItemsLimit,
                sort = sort.ByRankDesc(BuildLocationRank(args)),
            };

            IsRefreshing = true;
            var apiResponse =
                await ApiRepository.GetLocations(GetLocationsRequestHeaders(), filter);

            // On an error, items from earlier pages stay in ListItems while HasLocations is set to
            // false.
            if (apiResponse.Error != null)
            {
                IsRefreshing = false;
                HasLocations = false;
                return false;
            }

            foreach (var loc in apiResponse.Response.list)
                ListItems.Add(new ProductivityListItemViewModel(loc, args.EquipmentModel.SalesUnitOfMeasureShort));

            // A next link means more results. The offset advances by the page size (0, then 100,
            // then 200), and the nested call appends its page before this call sets HasLocations.
            CanLoadMore = apiResponse.Response.links.next != null;
            if (CanLoadMore)
            {
                offset += LocationRequestItemsLimit;
                await FetchLocations(offset, filterGuid, args);
            }

            HasLocations = ListItems.Any();
            IsRefreshing = false;
            return true;
        }

        private void OnError(ApiError err)
        {
            IsRefreshing = false;

            // Allows at most one error popup at a time. _popUpOpened is cleared only when the
            // popup's button closes it.
            if (_popUpOpened) return;

            _popUpOpened = true;
            App.NavigationService.PushPopup(new FancyAlertDialog(TranslationHelper.Translate("generic_error_label"),
                TranslationHelper.Translate("generic_error"),
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")), (s, e) =>
                {
                    App.NavigationService.PopPopup();
                    _popUpOpened = false;
                }));
        }

        private string[] GetLocationsRequestHeaders()
        {
            // A single header value that holds both names, separated by a comma.
            return new[] {"sales,statistics"};
        }

        private static LocationRank BuildLocationRank(ProductivityFilterEventArgs args)
        {
            // The limit value is scaled to 0 to 1 by dividing by 5, then formatted with two
            // decimals in en-GB so the decimal separator is a period. For example, ">" with value
            // 3 gives "> 0.60".
            var rankValue = args.LimitOperator + " " +
                            ((double) args.LimitValue / (ProductivityFilterEventArgs.LimitValues.Length-1)).ToString("F", CultureInfo.CreateSpecificCulture("en-GB"));
            return new LocationRank(args.GetEndPeriodDate(), args.EquipmentModel.categoryGuid, args.GetStartPeriodDate(),
                rankValue, args.RankType.type);
        }

        [ItemCanBeNull]
        public async Task<string> FetchGuid(ProductivityFilterEventArgs args)
        {
            // Posts a nearest-search filter with the same rank used for listing. Returns null when
            // the response carries no result.
            var response = await ApiRepository.PostLocationFilter(new Telneria.Models.Api.Filters.LocationFilter
            {
                nearestSearch = new NearestSearch
                {
                    latitude = GeolocationHelper.MyPosition.Latitude,
                    longitude = GeolocationHelper.MyPosition.Longitude,
                    radius = args.RadiusInKm
                },
                rank = BuildLocationRank(args)
            });
            return response.Response?.guid;
        }

        public async void DeleteLocation(Location location)
        {
            // Navigation back happens only when the delete succeeds. On an error the page stays
            // where it is.
            var response = await ApiRepository.DeleteLocation(location.core.guid);
            if(response.Error==null)
                await App.NavigationService.GoBack(1);
        }
    }
}
