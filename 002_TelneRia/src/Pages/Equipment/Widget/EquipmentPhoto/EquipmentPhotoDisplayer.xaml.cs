/*
 * Shows a full-screen backdrop page that steps through the photos of an EquipmentPhotosViewModel,
 * one at a time, with each photo's date, uploader, map thumbnail and coordinates. The constructor
 * binds the page to itself and builds one progress bar per photo. It then sets the model's current
 * index from the starting photo and calls UpdateUi, which copies that photo's values into the
 * bindable properties. Tap and left swipe advance through the model and leave the page once the
 * index passes the last photo; right swipe steps back unless already at the first. The navigation
 * bar is black while the page is shown and returns to the Accent resource color when it
 * disappears.
 */
using System;
using System.Globalization;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Syncfusion.XForms.Backdrop;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContentPageHelper = Telneria.Helpers.ContentPageHelper;

namespace Telneria.Pages.Equipment.Widget.EquipmentPhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentPhotoDisplayer : SfBackdropPage
    {
        /// <summary>
        /// Shared model whose CurrentPhotoIndex is the only position state; every handler moves it
        /// and then calls UpdateUi to redraw from it.
        /// </summary>
        private readonly EquipmentPhotosViewModel _model;
        private string _currentImageDate;
        private string _currentImageSource;
        /// <summary>
        /// Remembered so OnMapClicked can open the location of the photo on screen.
        /// </summary>
        private Models.Api.EquipmentModels.EquipmentPhoto _currentPhoto;
        private string _currentPhotoCoordinates;
        private string _currentPhotoLong;
        private string _currentPhotoOwner;
        private bool _loading;
        private ImageSource _mapSource;

        /// <summary>
        /// Each setter raises OnPropertyChanged so the XAML bindings, whose context is this page,
        /// refresh.
        /// </summary>
        [NotNull]
        public string CurrentImageSource
        {
            get => _currentImageSource;
            set
            {
                _currentImageSource = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string CurrentImageDate
        {
            get => _currentImageDate;
            set
            {
                _currentImageDate = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string CurrentPhotoOwner
        {
            get => _currentPhotoOwner;
            set
            {
                _currentPhotoOwner = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string CurrentPhotoLong
        {
            get => _currentPhotoLong;
            set
            {
                _currentPhotoLong = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string CurrentPhotoCoordinates
        {
            get => _currentPhotoCoordinates;
            set
            {
                _currentPhotoCoordinates = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public ImageSource MapSource
        {
            get => _mapSource;
            set
            {
                _mapSource = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                OnPropertyChanged();
            }
        }

        public EquipmentPhotoDisplayer(EquipmentPhotosViewModel model,
            Models.Api.EquipmentModels.EquipmentPhoto startingPhoto)
        {
            // Set before InitializeComponent so the XAML bindings resolve against this page's
            // properties.
            BindingContext = this;
            _model = model;
            // Gives the image binding a value before UpdateUi replaces it with the photo URL.
            CurrentImageSource = "ic_close";
            InitializeComponent();

            ((NavigationPage) Application.Current.MainPage).BarBackgroundColor = Color.Black;

            // Must run before UpdateUi, because SetUpPositionCounter indexes into the grid's
            // children.
            BuildProgressBars();
            _model.CurrentPhotoIndex = _model.Photos.IndexOf(startingPhoto);
            UpdateUi();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// Reapplies the black bar each time the page comes back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((NavigationPage) Application.Current.MainPage).BarBackgroundColor = Color.Black;
        }

        /// <summary>
        /// Restores the app's Accent bar color for the page underneath.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((NavigationPage) Application.Current.MainPage).BarBackgroundColor =
                (Color) Application.Current.Resources["Accent"];
        }

        /// <summary>
        /// With 0 or 1 photos no bars are built, and SetUpPositionCounter then returns early. With
        /// 3 photos, three star-width columns each get a third of the row, with bar i in column i,
        /// row 0.
        /// </summary>
        private void BuildProgressBars()
        {
            if (_model.Photos.Count < 2)
            {
                return;
            }

            for (var i = 0; i < _model.Photos.Count; i++)
            {
                ProgressBarsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                ProgressBarsGrid.Children.Add(
                    new ProgressBar
                    {
                        ProgressColor = (Color) Application.Current.Resources["Accent"]
                    }, i, 0);
            }
        }

        /// <summary>
        /// Does nothing until the model has a current index.
        /// </summary>
        private void UpdateUi()
        {
            if (!_model.CurrentPhotoIndex.HasValue)
            {
                return;
            }

            SetUpPositionCounter(_model.CurrentPhotoIndex.Value);

            _currentPhoto = _model.Photos[_model.CurrentPhotoIndex.Value];

            // The link's href gets "/?" appended before ApiService.AddUriToken builds the final
            // image URL.
            CurrentImageSource = ApiService.AddUriToken(
                _currentPhoto.Link.Href + "/?");
            CurrentImageDate = _currentPhoto.Date.ToString(CultureInfo.CurrentCulture);
            CurrentPhotoOwner = _currentPhoto.UploadedBy;

            // Without a GeoPosition the map and coordinates are cleared, so a previous photo's
            // location does not stay on screen.
            if (_currentPhoto.GeoPosition == null)
            {
                MapSource = null;
                CurrentPhotoCoordinates = string.Empty;
                return;
            }

            // The format string receives latitude and longitude twice, then the key; the resulting
            // string converts implicitly to an ImageSource.
            MapSource = string.Format(GeolocationHelper.GMapsUrl.SQUARE_WITH_MARKER,
                _currentPhoto.GeoPosition.latitude,
                _currentPhoto.GeoPosition.longitude,
                _currentPhoto.GeoPosition.latitude,
                _currentPhoto.GeoPosition.longitude,
                GeolocationHelper.GMapsUrl.GOOGLE_STATIC_MAPS_KEY);
            // Invariant culture keeps '.' as the decimal separator, e.g. "48.85, 2.35", whatever
            // the device locale.
            CurrentPhotoCoordinates = _currentPhoto.GeoPosition.latitude.ToString(CultureInfo.InvariantCulture) + ", " +
                                      _currentPhoto.GeoPosition.longitude.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// After NextPhoto, an index at or past Count means the last photo was passed, so the page
        /// pops itself on the main thread instead of indexing past the list.
        /// </summary>
        private async void OnLeftSwiped(object sender, EventArgs args)
        {
            if (!_model.CurrentPhotoIndex.HasValue)
            {
                return;
            }

            _model.NextPhoto();

            if (_model.CurrentPhotoIndex.Value >= _model.Photos.Count)
            {
                await Device.InvokeOnMainThreadAsync(() => App.NavigationService.GoBack(1u, true));
                return;
            }

            UpdateUi();
        }

        private void OnTap(object sender, EventArgs args)
        {
            // Same advance-or-close logic as a left swipe, run through ManageDoubleClick.
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (!_model.CurrentPhotoIndex.HasValue)
                {
                    return;
                }

                _model.NextPhoto();

                if (_model.CurrentPhotoIndex.Value >= _model.Photos.Count)
                {
                    await Device.InvokeOnMainThreadAsync(() => App.NavigationService.GoBack(1u, true));
                    return;
                }

                UpdateUi();
            });
        }

        private void OnRightSwiped(object sender, EventArgs args)
        {
            // At the first photo a right swipe does nothing.
            if (!_model.CurrentPhotoIndex.HasValue || _model.CurrentPhotoIndex.Value == 0)
            {
                return;
            }

            _model.PrevPhoto();

            UpdateUi();
        }

        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { App.NavigationService.GoBack(1u, true); });
        }

        private void OnInfoButtonClicked(object sender, EventArgs e)
        {
            // Hides the backdrop's back layer by setting IsBackLayerRevealed to false.
            CommonHelper.ManageDoubleClick(() => { IsBackLayerRevealed = false; });
        }

        private void OnMapClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // Photos without a location do not open the map app.
                if (_currentPhoto?.GeoPosition == null)
                {
                    return;
                }

                await GeolocationHelper.LaunchMap(_currentPhoto.GeoPosition.latitude,
                    _currentPhoto.GeoPosition.longitude);
            });
        }

        /// <summary>
        /// Marks bars 0 through index as full. With 4 photos and index 2, bars 0, 1 and 2 get
        /// Progress 1 and bar 3 stays at 0. An index beyond the built bars leaves them unchanged.
        /// </summary>
        private void SetUpPositionCounter(int index)
        {
            if (index >= ProgressBarsGrid.Children.Count)
            {
                return;
            }

            CleanProgressBars();

            for (var i = 0; i < index; i++)
            {
                (ProgressBarsGrid.Children[i] as ProgressBar).Progress = 1;
            }

            (ProgressBarsGrid.Children[index] as ProgressBar).Progress = 1;
        }

        /// <summary>
        /// Resets every bar to 0 first, so stepping backward also empties the bars after the
        /// current photo.
        /// </summary>
        private void CleanProgressBars()
        {
            foreach (var child in ProgressBarsGrid.Children)
            {
                (child as ProgressBar).Progress = 0;
            }
        }
    }
}
