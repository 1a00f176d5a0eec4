using System;
using System.Collections.Generic;
using DynamicData;
using Telneria.Pages.DeviceTests.Addition;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInstallationTestDetailPage : ContentPage
    {
        #region Get, Set

        /// <summary>
        /// Cast fails if PageModel is not a DeviceTestInstallationViewModel.
        /// </summary>
        private DeviceTestInstallationViewModel _deviceTestInstallationViewModel => (DeviceTestInstallationViewModel)PageModel;
        #endregion

        public DeviceInstallationTestDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AddDotsToView();
        }

        private async void SignTouchViewButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // The device id and test id tell the sign pad which test the signature belongs to.
                await Navigation.PushAsync(new SignPadPage(_deviceTestInstallationViewModel.Data.DevId,
                    _deviceTestInstallationViewModel.Data.DevTIstId, SentMessageAsyncPropiedad));
            }
            catch (Exception exception)
            {
                await DisplayAlert("Alerta", "Ocurrió un error al abrir el pad.", "Ok");
            }
        }

        private void AddDotsToView()
        {
            // Runs on every appearance, including returning from the sign pad, so the early return
            // keeps the dots from being added twice; if DotsView is not built yet, no dots are
            // added.
            if (DotsView == null || DotsView.Children.Count > 0) return;

            var i = 1;
            // Numbering starts at 1 and follows the order of DotDataItems, so three items show as
            // 1, 2, 3.
            _deviceTestInstallationViewModel.DotDataItems.ForEach(item =>
            {
                DotsView.Children.Add(
                    new DotWithIndex(new FMDotData
                    {
                        DotColor = item.DotColor,
                        DateCreated = item.DateCreated,
                        Index = i
                    })
                );
                ++i;
            });
            // Scrolls to the newest dot without animation; the task is not awaited, so the method
            // returns before scrolling ends.
            DotsCard.MoveToLastAsync(false);
        }
    }

    /// <summary>
    /// Generador de los puntitos y números en los que se muestra los tiempos de funcionamiento de una simulación de pruebas de
    /// un dispositivo
    /// </summary>
    public class DotWithIndex : StackLayout
    {
        public DotWithIndex(FMDotData data)
        {
            Margin = 5;
            Children.AddRange(new List<View>
            {
                new Label
                {
                    // A 10 by 10 frame with corner radius 5 draws a round dot.
                    Text = $"{data.Index}"
                },
                new Frame
                {
                    HasShadow = false,
                    CornerRadius = 5,
                    BackgroundColor = data.DotColor,
                    HeightRequest = 10,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 10
                }
            });
        }
    }
}
