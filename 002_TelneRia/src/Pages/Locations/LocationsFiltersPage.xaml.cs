/*
 * Builds one filter row per location category in the view model: a check box and, for categories
 * with several types, a type picker. Applying writes the rows back into the view model's selected
 * categories, applies the filters, hands the view model to the caller's callback and navigates
 * back. Reset skips the rows. Leaving the page by any route asks the view model to reload its
 * applied filters.
 */
using System;
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Styles;
using Telneria.ViewModels;
using Syncfusion.SfAutoComplete.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LocationsFiltersPage : ContentPage
	{
		public static string TAG = "LocationsFiltersPage";
		private readonly LocationsFiltersViewModel filtersViewModel;
		
		/// <summary>
		/// One entry per row: the category with its check box and picker. The picker is null when
		/// the category has one type or none.
		/// </summary>
		private readonly List<Tuple<LocationCategory, Tuple<CheckBox, Picker>>> locationsFiltersItems;
		private readonly Action<LocationsFiltersViewModel> setFiltersCallback;

		public LocationsFiltersPage (Action<LocationsFiltersViewModel> setFiltersCallback, LocationsFiltersViewModel locationViewModel) {
			locationsFiltersItems = new List<Tuple<LocationCategory, Tuple<CheckBox, Picker>>>();
			InitializeComponent();
			
			this.setFiltersCallback = setFiltersCallback;
			BindingContext = filtersViewModel = locationViewModel;
			
			InitLocationsFilters();
		}

		protected override void OnAppearing() {
			SearchBarF.Focus();
		}

		private void InitLocationsFilters() {
			if (filtersViewModel.LocationCategories == null) {
				return;
			}

			foreach (var category in filtersViewModel.LocationCategories.Keys) {
				CreateLocationsFilter(category, filtersViewModel.LocationCategories[category]);
			}
		}

		private void CreateLocationsFilter(LocationCategory category, List<LocationType> locationTypes) {
			var layout = new StackLayout
			{
				HeightRequest = 35,
				Orientation = StackOrientation.Horizontal
			};
			
			// Starts checked when the category is already among the selected ones, so reopening
			// the page shows the earlier choice.
			var checkBox = new CheckBox {
				Color = (Color) Application.Current.Resources["DorreviaGrey"],
				IsChecked = filtersViewModel.SelectedLocationCategories.ContainsKey(category)
			};

			var label = new Label {
				Margin = new Thickness(-4, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = category.name,
				FontSize = 14,
				Style = (Style) GeneralDevicesStyle.SharedInstance["ContentStyle"]
			};
			
			layout.Children.Add(checkBox);
			layout.Children.Add(label);

			Picker pickerType = null;
			// With one type or none, no picker is made, and a checked category is later stored
			// with a null type.
			if (locationTypes is {Count: > 1}) {
				pickerType = new Picker {
					WidthRequest = 130,
					FontSize = 13
				};
				
				var options = new List<LocationTypeOption>();
				// The first option has a null type and stands for every type of the category.
				// Types flagged dummy are left out.
				options.Add(new LocationTypeOption(Helpers.TranslationHelper.Translate("generic_all"), null));
				foreach (var locationType in locationTypes) {
					if (!locationType.dummy) {
						options.Add(new LocationTypeOption(locationType.name, locationType));
					}
				}
				pickerType.ItemsSource = options;
				pickerType.ItemDisplayBinding = new Binding("Text");
				if (filtersViewModel.SelectedLocationCategories.ContainsKey(category) && filtersViewModel.SelectedLocationCategories[category].Item2 != null) {
					// A fresh option is assigned here. The picker matches it against ItemsSource
					// through LocationTypeOption.Equals, which compares type guids.
					pickerType.SelectedItem = new LocationTypeOption(filtersViewModel.SelectedLocationCategories[category].Item2.name, filtersViewModel.SelectedLocationCategories[category].Item2);
				}
				else {
					pickerType.SelectedIndex = 0;
				}
				
				layout.Children.Add(pickerType);
				pickerType.IsVisible = checkBox.IsChecked;
				// Unchecking hides the picker. Checking shows it again and resets it to the
				// all-types option.
				checkBox.CheckedChanged += (_, _) =>
				{
					pickerType.IsVisible = checkBox.IsChecked;
					if (checkBox.IsChecked) {
						pickerType.SelectedIndex = 0;
					}
				};
			}
			
			locationsFiltersItems.Add(new Tuple<LocationCategory, Tuple<CheckBox, Picker>>(category, new Tuple<CheckBox, Picker>(checkBox, pickerType)));
			LocationsTypeLayout.Children.Add(layout);
		}

		public void OnApplyButtonClicked(object sender, EventArgs e) {
			// Rows are read into the view model before ApplyFilters runs, so the applied filters
			// reflect the current check boxes.
			CommonHelper.ManageDoubleClick(async void () =>
			{
				CompleteFiltersViewModel();
				filtersViewModel.ApplyFilters();
				setFiltersCallback(filtersViewModel);
				await App.NavigationService.GoBack();
			});
		}

		private void CompleteFiltersViewModel() {
			// The selection is rebuilt from scratch. For example, a checked row showing the
			// all-types option, or having no picker, is stored with a null type.
			filtersViewModel.SelectedLocationCategories.Clear();
			foreach (var item in locationsFiltersItems) {
				if (item.Item2.Item1.IsChecked) {
					var picker = item.Item2.Item2;

					LocationType locationType = null;
					if (picker != null && ((LocationTypeOption)picker.SelectedItem).Type != null) {
						locationType = ((LocationTypeOption)picker.SelectedItem).Type;
					}
					
					filtersViewModel.SelectedLocationCategories.Add(
						item.Item1,
						new Tuple<LocationCategory, LocationType>(item.Item1, locationType)
					);
				}
			}
		}

		protected override void OnDisappearing() {
			// Runs on every exit, including after apply or reset.
			filtersViewModel.ReloadAppliedFilters();
			base.OnDisappearing();
		}

		private void OnResetButtonClicked(object sender, EventArgs e) {
			// Reset ignores the rows. The view model's own reset state is applied and passed to
			// the callback.
			CommonHelper.ManageDoubleClick(() => {
				filtersViewModel.Reset();
				filtersViewModel.ApplyFilters();
				setFiltersCallback(filtersViewModel);
				App.NavigationService.GoBack();
			});
		}

		private class LocationTypeOption {
			public LocationType Type { get; }
			public string Text { get; }

			public LocationTypeOption(string text, LocationType locationType) {
				Text = text;
				Type = locationType;
			}

			/// <summary>
			/// Typed options are equal when their guids match, and two typeless options, such as
			/// the all-types entry, when their texts match. A typed and a typeless option never
			/// match.
			/// </summary>
			public override bool Equals(object obj) {
				var locationTypeOption = (LocationTypeOption)obj;
				
				if (Type != null) {
					return locationTypeOption.Type != null && Type.guid.Equals(locationTypeOption.Type.guid);
				}
				else if (locationTypeOption.Type != null) {
					return false;
				}
				
				return Text.Equals(locationTypeOption.Text);
			}

			/// <summary>
			/// Hashes the same key that Equals compares, so equal options hash alike.
			/// </summary>
			public override int GetHashCode() {
				if (Type != null) {
					return Type.guid.GetHashCode();
				}
				
				return Text.GetHashCode();
			}
		}
	}
}
