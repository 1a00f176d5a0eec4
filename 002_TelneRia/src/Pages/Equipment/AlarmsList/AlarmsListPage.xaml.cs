/*
 * Builds the alarm view model from the given id, binds the page to it, and forwards list appearing
 * and selection events to it. Appearing, the retry ribbon and pull-to-refresh all reload through
 * InitLists. The legend and settings overlays toggle against each other, and button handlers run
 * their work through CommonHelper.ManageDoubleClick.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.AlarmsList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsListPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler and the filters page, so
        /// filter state persists while the page lives.
        /// </summary>
        private readonly ViewModels.EquipmentAlarmsViewModel _alarmViewModel;
        public AlarmsListPage(string guid)
        {
            _alarmViewModel = new ViewModels.EquipmentAlarmsViewModel(guid);
            // Set before InitializeComponent so XAML bindings resolve against the view model as
            // they are created.
            BindingContext = _alarmViewModel;
            InitializeComponent();
            AlarmListView.ItemAppearing += _alarmViewModel.OnListItemAppearing;
            // Clearing the selection after forwarding lets the same row be tapped again, since
            // ItemSelected fires only when the selection changes.
            AlarmListView.ItemSelected += (a, b) => { _alarmViewModel.OnItemSelectedAsync(a, b); AlarmListView.SelectedItem = null; };
            NoAlarmCard.WidthRequest = ContentPageView.Width;
        }

        /// <summary>
        /// Runs on every appearance, so coming back from the filters page reloads the lists.
        /// </summary>
        protected override async void OnAppearing()
        {
            await _alarmViewModel.InitLists();
        }

        void OnLegendClicked(object sender, System.EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(() =>
            {
                highlightLegendView.IsVisible = !highlightLegendView.IsVisible;
                // Showing the legend also closes the settings panel.
                settingsView.IsVisible = false;
            });
        }

        void SettingsContentViewClicked(object sender, System.EventArgs e)
        {
            settingsView.IsVisible = false;
        }

        void OnSettingsClicked(object sender, System.EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(() =>
            {
                var isSettingsPanelVisible = !settingsView.IsVisible;

                highlightLegendView.WidthRequest = Width;
                highlightLegendView.HeightRequest = Height;
                // Settings open only when toggled on and the legend is hidden.
                settingsView.IsVisible = isSettingsPanelVisible && !highlightLegendView.IsVisible;

                // Setter for positioning in middle of screen
                var customWidth = 325;
                var customHeight = 250;
                // A 375-wide page gives (375 - 325) / 2 = 25 on each side, centring the 325 by 250
                // popup.
                var widthMargin = (Width - customWidth) / 2;
                var heightMargin = (Height - customHeight) / 2;
                popupLegendView.Margin = new Thickness(widthMargin, heightMargin, widthMargin, heightMargin);
            });
        }

        private void MissingConnectionRibbon_OnRetryTapped(object sender, EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(async () =>
            {
                await _alarmViewModel.InitLists();
            });
        }

        private Xamarin.Forms.Page GetFiltersPage()
        {
            // The callback refreshes the filter icon using the shared filters view model.
            return new AlarmsFiltersPage(o =>
            {
                _alarmViewModel.SetFilterIcon();
            }, _alarmViewModel.AlarmsFiltersViewModel);
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(async () =>
            {
                // The spinner shows for at least one second before the reload starts.
                PullToRefresh.IsRefreshing = true;
                await Task.Delay(1000);
                await _alarmViewModel.InitLists();
                PullToRefresh.IsRefreshing = false;
            });
        }

        private void OnFilterButtonPressed(object sender, EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(GetFiltersPage(), false);
            });
        }
    }
}
