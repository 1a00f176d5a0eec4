/*
 * Shows the details of one device installation test. A view model built from the test and the
 * telemetry core is the page's binding context. Each time the page appears, it loads data, sets
 * the model to loading, success or error, and fills a card with dots.
 */
using DynamicData;
using Telneria.Models.Api.DeviceModels;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInstallationTestDetailPage : ContentPage
    {
        private readonly DeviceTestInstallationViewModel _model;

        public DeviceInstallationTestDetailPage(DeviceTest test, TelemetryDeviceCore telemetryDeviceCore)
        {
            // The binding context is set before InitializeComponent so the XAML bindings find the
            // model as soon as they are created.
            BindingContext = _model = new DeviceTestInstallationViewModel(test, telemetryDeviceCore);

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _model.SetLoading();
            if (await _model.FetchData())
            {
                _model.SetSuccess();
                LoadDots();
            }
            else
            {
                _model.SetError();
            }
        }

        private async void OnCertificationRequested(object o, EventArgs eventArgs)
        {
            _model.SetLoading();
            // Data is refetched only after certification succeeds, and either failure ends in the
            // error state.
            if (!await _model.RequestCertification()) _model.SetError();
            else if (!await _model.FetchData()) _model.SetError();
            else _model.SetSuccess();
        }


        private void LoadDots()
        {
            // With no dots, the card's visibility and its current children stay as they were.
            if (!_model.FmDots.Any()) return;

            DotsView.Children.Clear();
            DotsCard.IsVisible = true;
            
            // Adds one DotWithIndex per FmDots entry, in the same order.
            DotsView.Children.AddRange(_model.FmDots.Select(dd => new DotWithIndex(dd)));
        }
    }
}
