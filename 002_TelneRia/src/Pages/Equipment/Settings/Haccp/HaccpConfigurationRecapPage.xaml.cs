/*
 * Shows the HACCP configuration recap for one piece of equipment, using a view model built from it
 * as the binding context. Each time the page appears it reloads data and moves the view model to
 * loading, then to success or error. Every tap handler goes through
 * CommonHelper.ManageDoubleClick. After a successful delete, the page fetches the data again
 * before it reports success.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings.Haccp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpConfigurationRecapPage
    {
        private readonly HaccpRecapPageViewModel _model;

        public HaccpConfigurationRecapPage(Models.Api.EquipmentModels.Equipment equipment)
        {
            // The view model is assigned before InitializeComponent, so XAML bindings resolve
            // against it as they are created.
            BindingContext = _model = new HaccpRecapPageViewModel(equipment);

            InitializeComponent();

            this.SetFullScreenMode(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, not only the first, so returning to the page
            // refreshes the recap.
            FetchData();
        }

        private async void FetchData()
        {
            _model.SetLoading();
            // A false result from FetchData maps to the error state, which the retry ribbon
            // handler reloads from.
            if (await _model.FetchData())
            {
                _model.SetSuccess();
            }
            else
            {
                _model.SetError();
            }
        }

        private void MissingConnectionRibbon_OnRetryTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                FetchData();
            });
        }

        private void OnConfigureTapped(object sender, HaccpRecapEventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Configure(e.Info);
            });
        }

        private void OnDeleteTapped(object sender, HaccpRecapEventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                _model.SetLoading();
                await System.Threading.Tasks.Task.Delay(900);

                var success = await _model.Delete(e.Info);
                // Data is refetched only after a successful delete. A failed delete or a failed
                // refetch both end in the error state.
                if (success)
                {
                    success = await _model.FetchData();
                }

                if (success)
                {
                    _model.SetSuccess();
                }
                else
                {
                    _model.SetError();
                }
            });
        }

        private void OnEditTapped(object sender, HaccpRecapEventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Edit(e.Info);
            });
        }

        private void OnBackTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                await App.NavigationService.GoBack(1, true);
            });
        }
    }
}
