/*
 * Content view for an equipment page's data tab. It is the CloudPageBuilder that the cloud view
 * model calls to draw its widgets, and each Render method clears one stack and refills it from
 * that view model's current data. Init must run with the page's EquipmentDetailViewModel before
 * any render or photo action, because those read the view models it stores. Two inner tabs switch
 * between the cloud view and the live view; live is offered only when the equipment has a
 * telemetry device. Photos are fetched, shown, opened, taken and uploaded here, with a distance
 * check against the location's registered position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Pages.Equipment.BigChart;
using Telneria.Pages.Equipment.Widget;
using Telneria.Pages.Equipment.Widget.EquipmentPhoto;
using Telneria.Pages.Equipment.Widget.HaccpWidgets;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Tabs
{
    /// <summary>
    /// The data tab of an equipment page: the cloud data widgets (drawn as the cloud view model
    /// asks) and, on its second inner tab, the live data read from the device over BLE.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDataTab : ContentView, CloudPageBuilder, IDestroyableEntity
    {
        /// <summary>
        /// Inner tab indexes used by GoToTab and SelectedTab.
        /// </summary>
        public const int CloudTab = 0;
        public const int LiveTab = 1;

        /// <summary>
        /// Set by Init and read by nothing else in this view.
        /// </summary>
        private EquipmentDetailViewModel _viewModel;
        private EquipmentCloudViewModel _cloudViewModel;
        private EquipmentPhotosViewModel _photosViewModel;

        public EquipmentDataTab()
        {
            InitializeComponent();
            CloudTabButton.Text = TranslationHelper.Translate("equipment_data_cloud");
            LiveTabButton.Text = TranslationHelper.Translate("equipment_data_live");
            LastSignOfLifeTitle.Text = TranslationHelper.Translate("equipment_last_sign_of_life");
            // Starts on the cloud tab. The live button's visibility is only settled later, by
            // Init.
            GoToTab(CloudTab);
        }

        /// <summary>
        /// The inner tab shown: CloudTab or LiveTab.
        /// </summary>
        public int SelectedTab { get; private set; }

        /// <summary>
        /// Binds the cloud part to the page's cloud view model and the live part to its live view
        /// model, then starts loading the cloud data.
        /// </summary>
        public void Init(EquipmentDetailViewModel viewModel)
        {
            _viewModel = viewModel;
            _cloudViewModel = viewModel.EquipmentCloudViewModel;
            // Kept across reloads: a reload's RenderPhotos may still be fetching into it.
            _photosViewModel ??= new EquipmentPhotosViewModel(viewModel.Equipment);

            // Rebound on every Init, so a reload points the cloud part at the current cloud view
            // model.
            CloudView.BindingContext = _cloudViewModel;
            // On a reload the page's view model has already run Initialize with this builder, so
            // the cloud data is loaded only when this view becomes the builder.
            if (_cloudViewModel.PageBuilder != this)
            {
                _cloudViewModel.PageBuilder = this;
                _cloudViewModel.Initialize();
            }

            // The live view wires itself up when its binding context becomes the live view model.
            if (viewModel.HasTelemetryDevice && viewModel.EquipmentLiveViewModel != null)
            {
                LivePage.BindingContext = viewModel.EquipmentLiveViewModel;
            }

            // GoToTab checks this visibility. After Init, equipment without a telemetry device can
            // therefore never switch to the live tab.
            LiveTabButton.IsVisible = viewModel.HasTelemetryDevice;
        }

        public void GoToTab(int index)
        {
            // A request for the live tab falls back to the cloud tab while the live button is
            // hidden, and any index other than LiveTab also means cloud. Example: GoToTab(1) with
            // no telemetry device sets SelectedTab to 0.
            SelectedTab = index == LiveTab && LiveTabButton.IsVisible ? LiveTab : CloudTab;
            CloudView.IsVisible = SelectedTab == CloudTab;
            LiveView.IsVisible = SelectedTab == LiveTab;
            CloudTabButton.FontAttributes = SelectedTab == CloudTab ? FontAttributes.Bold : FontAttributes.None;
            LiveTabButton.FontAttributes = SelectedTab == LiveTab ? FontAttributes.Bold : FontAttributes.None;
        }

        private void OnCloudTabClicked(object sender, EventArgs e)
        {
            GoToTab(CloudTab);
        }

        private void OnLiveTabClicked(object sender, EventArgs e)
        {
            GoToTab(LiveTab);
        }

        public void RenderEquipmentTypeImage()
        {
            var image = _cloudViewModel.Equipment?.core?.model?.Image;
            // An empty or missing image path sets the source to null rather than to an empty
            // string.
            EquipmentTypeImage.Source = string.IsNullOrEmpty(image) ? null : image;
        }

        public async void RenderPhotos()
        {
            // The stack is rebuilt only after the fetch finishes, and on the main thread because
            // it changes views.
            await _photosViewModel.FetchPhotos();
            await Device.InvokeOnMainThreadAsync(() =>
            {
                PhotosStack.Children.Clear();
                foreach (var photo in _photosViewModel.Photos)
                {
                    var item = photo;
                    // Photos without a link href are skipped.
                    if (item.Link?.Href == null)
                    {
                        continue;
                    }

                    // The URI is the photo's href with "/?" appended, passed through
                    // ApiService.AddUriToken before it is loaded.
                    var source = ImageSource.FromUri(new Uri(ApiService.AddUriToken(item.Link.Href + "/?")));
                    PhotosStack.Children.Add(new EquipmentPhotoItem(source, (s, e) => OpenPhoto(item), null));
                }

                // The stack is hidden when no photo produced an item, including when there are no
                // photos at all.
                PhotosStack.IsVisible = PhotosStack.Children.Count > 0;
            });
        }

        /// <summary>
        /// Opens the photo gallery on the given photo.
        /// </summary>
        public void OpenPhoto(Models.Api.EquipmentModels.EquipmentPhoto photo)
        {
            // The gallery gets the shared photos view model, so it works on the same photo list
            // rendered here.
            App.NavigationService.NavigateAsync(new EquipmentPhotoDisplayer(_photosViewModel, photo));
        }

        /// <summary>
        /// Beyond this distance (in km) from the registered position of the location, a photo's
        /// position is anomalous and the user is asked what to do.
        /// </summary>
        public const double AnomalousDistanceKm = 1.0;

        private bool _uploadingPhotoRunning;

        /// <summary>
        /// True while a photo is being uploaded.
        /// </summary>
        public bool UploadingPhotoRunning
        {
            get => _uploadingPhotoRunning;
            private set
            {
                _uploadingPhotoRunning = value;
                // Notifies bindings on this view of each change to the flag.
                OnPropertyChanged();
            }
        }

        private async void OnAddPhotoClicked(object sender, EventArgs e)
        {
            await AddPhoto();
        }

        /// <summary>
        /// Takes a photo and uploads it. When the phone is far from the registered position of the
        /// equipment's location, the user chooses to move the location to the phone's position, to
        /// upload the photo without its position, or to cancel.
        /// </summary>
        public async Task AddPhoto()
        {
            // A cancelled capture returns null and ends here, with nothing uploaded.
            var file = await MediaPicker.CapturePhotoAsync();
            if (file == null)
            {
                return;
            }

            var location = _cloudViewModel.Equipment?.equipmentInstallation?.plant?.location?.geoPosition;
            var myPosition = GeolocationHelper.MyPosition;
            // The prompt appears only when the location has a registered position, the phone's
            // position is known and real according to GeolocationHelper, and the distance exceeds
            // 1 km. Otherwise the photo uploads with the user's position. Example: two points
            // 0.01° of latitude apart are about 1.11 km apart, so they trigger the prompt.
            if (location != null && myPosition != null && GeolocationHelper.IsMyPositionReal()
                && DistanceKm(location.latitude, location.longitude, myPosition.Latitude, myPosition.Longitude) > AnomalousDistanceKm)
            {
                // Each choice first closes the popup. Fixing awaits FixLocation before uploading
                // with the position. Keeping uploads without the position. The last callback only
                // closes the popup.
                var dialog = new AnomalousLocationDialogViewModel(
                    TranslationHelper.Translate("equipment_photo_anomalous_location_title"),
                    TranslationHelper.Translate("equipment_photo_anomalous_location_message"),
                    null,
                    TranslationHelper.Translate("equipment_photo_fix_location"),
                    async () =>
                    {
                        await App.NavigationService.PopPopup();
                        await _cloudViewModel.FixLocation();
                        await UploadPhoto(file, true);
                    },
                    TranslationHelper.Translate("equipment_photo_keep_location"),
                    async () =>
                    {
                        await App.NavigationService.PopPopup();
                        await UploadPhoto(file, false);
                    },
                    async () => await App.NavigationService.PopPopup());
                await App.NavigationService.PushPopup(new AnomalousLocationDialog(dialog));
                // Returns right after pushing the popup. The upload happens later, inside
                // whichever callback the user picks.
                return;
            }

            await UploadPhoto(file, true);
        }

        private async Task UploadPhoto(FileResult file, bool sendUserPosition)
        {
            // Both this view's flag and the cloud view model are told about the upload. The
            // finally block resets both even if SendPicture throws.
            UploadingPhotoRunning = true;
            _cloudViewModel.UploadingPhoto(true);
            bool sent;
            try
            {
                sent = await _photosViewModel.SendPicture(file, sendUserPosition);
            }
            finally
            {
                UploadingPhotoRunning = false;
                _cloudViewModel.UploadingPhoto(false);
            }

            // A false result shows an error alert. An exception from SendPicture is not caught
            // here; it reaches the caller after the flags are reset.
            if (!sent)
            {
                await Application.Current.MainPage.DisplayAlert(
                    TranslationHelper.Translate("generic_error"),
                    TranslationHelper.Translate("equipment_photo_upload_error"),
                    TranslationHelper.Translate("generic_ok"));
            }
        }

        /// <summary>
        /// The great-circle distance between two positions, in km.
        /// </summary>
        public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            // Haversine formula on a sphere with a mean radius of 6371 km.
            const double earthRadiusKm = 6371.0;
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            // a is the square of half the chord between the points on a unit sphere, and 2·Atan2
            // turns it into the central angle. Example: (0,0) to (0,1) gives a ≈ 7.6e-5, an angle
            // of ≈ 0.017453 rad and a distance of about 111.2 km.
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public void RenderSales()
        {
            // Clearing first means a repeated call replaces the widget instead of adding another.
            // A null widget view model leaves the stack empty.
            SalesStack.Children.Clear();
            if (_cloudViewModel.SalesWidgetCardsViewModel != null)
            {
                SalesStack.Children.Add(new SalesWidget(_cloudViewModel.SalesWidgetCardsViewModel));
            }
        }

        public void RenderSalesByWeeks()
        {
            SalesByWeeksStack.Children.Clear();
            if (_cloudViewModel.WeekDaySalesWidget != null)
            {
                SalesByWeeksStack.Children.Add(new SalesByWeeksWidget(_cloudViewModel.WeekDaySalesWidget));
            }
        }

        public void RenderSalesIndexes()
        {
            SalesIndexesStack.Children.Clear();
            if (_cloudViewModel.SalesIndexesWidget != null)
            {
                SalesIndexesStack.Children.Add(new SalesIndexesWidget(_cloudViewModel.SalesIndexesWidget));
            }
        }

        /// <summary>
        /// Clears the diagnostic and HACCP stacks but leaves the alarms, sales and photo stacks
        /// untouched.
        /// </summary>
        public void clearDiagnostics()
        {
            TemperaturesStack.Children.Clear();
            DoorStatusesStack.Children.Clear();
            StatusesStack.Children.Clear();
            SignalPowerStack.Children.Clear();
            HaccpStack.Children.Clear();
        }

        public void RenderTemperatures()
        {
            TemperaturesStack.Children.Clear();
            foreach (var temperature in _cloudViewModel.Temperatures)
            {
                // Temperature cards are the only ones that open a big chart on tap.
                TemperaturesStack.Children.Add(CreateDiagnosticCard(temperature, true));
                // refresh is called after the card is added, on the same view model the card is
                // bound to.
                temperature.refresh();
            }
        }

        public void RenderSignalPower()
        {
            SignalPowerStack.Children.Clear();
            if (_cloudViewModel.SignalPower != null)
            {
                SignalPowerStack.Children.Add(CreateDiagnosticCard(_cloudViewModel.SignalPower, false));
                _cloudViewModel.SignalPower.refresh();
            }
        }

        public void RenderDoorStatuses()
        {
            DoorStatusesStack.Children.Clear();
            foreach (var status in _cloudViewModel.DoorStatuses)
            {
                DoorStatusesStack.Children.Add(new StatusWidget(status));
                status.refresh();
            }
        }

        public void RenderStatuses()
        {
            StatusesStack.Children.Clear();
            foreach (var status in _cloudViewModel.Statuses)
            {
                StatusesStack.Children.Add(new StatusWidget(status));
                status.refresh();
            }
        }

        public void RenderAlarms()
        {
            AlarmsStack.Children.Clear();
            if (_cloudViewModel.AlarmsWidgetViewModel != null)
            {
                AlarmsStack.Children.Add(new EquipmentAlarmWidget(_cloudViewModel.AlarmsWidgetViewModel));
            }
        }

        public void RenderHACCP(List<HaccpWidgetViewModel> configured, List<HaccpWidgetViewModel> notConfigured)
        {
            HaccpStack.Children.Clear();
            // Configured widgets are listed before the not-configured ones.
            foreach (var model in configured)
            {
                HaccpStack.Children.Add(new HaccpWidget(model));
            }

            foreach (var model in notConfigured)
            {
                HaccpStack.Children.Add(new HaccpWidget(model));
            }
        }

        /// <summary>
        /// A card with a diagnostic's title and last value; a tap on a temperature opens its big chart.
        /// </summary>
        private View CreateDiagnosticCard(DiagnosticViewModel diagnostic, bool opensChart)
        {
            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(DiagnosticViewModel.WidgetTitle));
            var value = new Label();
            // Only temperature and network status diagnostics get a value binding. Any other type
            // shows just its title and spinner.
            if (diagnostic is TemperatureWidgetViewModel)
            {
                value.SetBinding(Label.TextProperty, nameof(TemperatureWidgetViewModel.RaiseConditions));
            }
            else if (diagnostic is NetworkStatusDiagnosticViewModel)
            {
                value.SetBinding(Label.TextProperty, nameof(NetworkStatusDiagnosticViewModel.SignalText));
            }

            var loading = new ActivityIndicator();
            // The spinner runs while Loaded is false, through a negating converter.
            loading.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DiagnosticViewModel.Loaded), converter: new Converters.NegateBooleanConverter());
            // The card's binding context is the diagnostic, so the title, value and spinner
            // bindings inside it all read from that diagnostic.
            var card = new Frame
            {
                Margin = new Thickness(10, 5),
                BindingContext = diagnostic,
                Content = new StackLayout { Children = { title, value, loading } }
            };

            if (opensChart)
            {
                var tap = new TapGestureRecognizer();
                // The chart opens with the diagnostic's equipment guid, alarm config and time
                // zone, read at the moment of the tap.
                tap.Tapped += (s, e) => App.NavigationService.NavigateAsync(new BigChartPage(
                    diagnostic.GetEquipmentGuid(), diagnostic.DiagnosticTypeAlarmConfig, diagnostic.GetEquipmentTimeZoneInfo()));
                card.GestureRecognizers.Add(tap);
            }

            return card;
        }

        public void Destroy()
        {
            // The live page is destroyed whether or not it was bound. Temperatures are disposed
            // only if Init has set the cloud view model; otherwise the loop runs over an empty
            // collection.
            LivePage.Destroy();
            foreach (var temperature in _cloudViewModel?.Temperatures ?? new System.Collections.ObjectModel.ObservableCollection<DiagnosticViewModel>())
            {
                temperature.Dispose();
            }
        }
    }
}
