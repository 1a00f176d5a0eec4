/*
 * Shows an alarm notification and bound to its view model, which gets a reference back to this
 * view. It shows one equipment card on request and opens the equipment, location or alarm detail
 * page when tapped. Each of the three navigation paths has its own flag, which is set before the
 * navigation is awaited and cleared after it, so taps arriving meanwhile are ignored.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.AlarmDetails;
using Telneria.Pages.Locations;
using Telneria.Templates;
using Telneria.ViewModels.Notifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.NotificationsCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmNotificationView : ContentView
    {
        #region Fields
        /// <summary>
        /// One guard flag per destination, so a pending navigation to one page does not block taps
        /// on the others.
        /// </summary>
        private bool alarmDetailsClicked;
        private bool equipmentDetailClicked;
        private bool locationDetailsClicked;

        private readonly AlarmNotificationViewModel _viewModel;
        #endregion

        #region Constructor
        public AlarmNotificationView(AlarmNotificationViewModel vm)
        {
            // The view model receives this view before binding, so it can reach RenderEquipment.
            vm.view = this;
            BindingContext = vm;

            _viewModel = vm;
            InitializeComponent();
        }
        #endregion

        #region Methods
        public void RenderEquipment(Telneria.Models.Api.EquipmentModels.Equipment equipment)
        {
            // Clearing first means each call replaces the card, so at most one equipment card is
            // shown.
            EquipmentContainer.Children.Clear();
            EquipmentContainer.Children.Add(new EquipmentTmp(equipment, OnEquipmentTmp_Tapped));

            void OnEquipmentTmp_Tapped(Telneria.Models.Api.EquipmentModels.Equipment e)
            {
                if (equipmentDetailClicked)
                    return;

                Device.InvokeOnMainThreadAsync(async () =>
                {
                    equipmentDetailClicked = true;
                    // Opens the page for the equipment given to RenderEquipment rather than the
                    // tap's argument.
                    await App.NavigationService.NavigateAsync(new EquipmentTabbedPage(equipment.core.guid, null), false);
                    equipmentDetailClicked = false;
                });
            }
        }
        #endregion

        #region Event
        void OnLocationCardTapped(object sender, EventArgs e)
        {
            // Location and alarm taps pass through CommonHelper.ManageDoubleClick before the flag
            // is checked; equipment taps rely on the flag alone.
            CommonHelper.ManageDoubleClick(() =>
            {
                if (locationDetailsClicked)
                    return;

                Device.InvokeOnMainThreadAsync(async () =>
                {
                    locationDetailsClicked = true;
                    await App.NavigationService.NavigateAsync(new LocationsDetailPage(_viewModel.Location, null, null), false);
                    locationDetailsClicked = false;
                });
            });
        }

        void AlarmDetails(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                if (alarmDetailsClicked)
                    return;

                Device.InvokeOnMainThreadAsync(async () =>
                {
                    alarmDetailsClicked = true;
                    await App.NavigationService.NavigateAsync(new AlarmDetailsPage(_viewModel.Alarm.guid), true);
                    alarmDetailsClicked = false;
                });
            });
        }
        #endregion
    }
}
