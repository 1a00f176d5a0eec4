/*
 * Wires the HACCP configuration page to its view model when it appears. Controls are bound to view
 * model properties, and each time IsChanged becomes true the save button's state is rechecked on
 * the main thread. Picking a content type waits until that entry finishes loading, then copies its
 * temperatures and unit into the controls.
 */
using Telneria.ViewModels.EquipmentPage;
using Telneria.DataAccess.SQLite.Entities;
using Telneria.Helpers;
using Telneria.Pages.Equipment.BatchData.List;

using System;
using System.Linq;
using System.Reactive.Linq;
using Telneria.Utils;
using Telneria.Excepciones;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using ReactiveUI;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Forms;


namespace Telneria.Pages.Equipment.HaccpConfiguration
{
    public partial class HaccpConfigurationPage
    {
        protected override void OnAppearing()
        {
            // The base call runs first so the page's normal appearing logic completes before the
            // bindings and subscriptions are added.
            base.OnAppearing(); 

            this.ApplyBindings();
          
            //se suscribe al observable isChanged del viewmodel
            this.viewModel.WhenAnyValue(x => x.IsChanged)
                .Where(x => x == true) //cuando se cambia el valor
                .Subscribe(x => {
                    // The change notification may arrive off the UI thread, so the save button
                    // check is marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(() => this.CheckSaveButtonValidity());
                });
            
        }

        //enlaza los controles con las propiedades del viewmodel
        private void ApplyBindings()
        {
            // The two-way mode lets a picker selection flow back into SelectedContentTypeIndex.
            this.ContentTypePicker.SetBinding(Picker.SelectedIndexProperty, nameof(HaccpConfigurationViewModel.SelectedContentTypeIndex), BindingMode.TwoWay);
            this.MinTempUnit.SetBinding(Label.TextProperty, nameof(HaccpConfigurationViewModel.UnitOfMeasure));
            this.MinTempEntry.SetBinding(SfNumericTextBox.ValueProperty, nameof(HaccpConfigurationViewModel.MinTemp), BindingMode.TwoWay);
            this.MaxTempUnit.SetBinding(Label.TextProperty, nameof(HaccpConfigurationViewModel.UnitOfMeasure));
            this.MaxTempEntry.SetBinding(SfNumericTextBox.ValueProperty, nameof(HaccpConfigurationViewModel.MaxTemp), BindingMode.TwoWay);
            this.BoundsWarnLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(HaccpConfigurationViewModel.BoundsWarn));
            this.DefrostLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(HaccpConfigurationViewModel.DefrostVisible));
        }
       
        //tap event on tresholds
        void OnTresholdsTap(object sender, EventArgs e)
        {
            // Both elements are always flipped together, so they share one visibility state.
            if (this.EntriesLayout.IsVisible)
            {
                this.EntriesLayout.IsVisible = false;
                this.SavingLabel.IsVisible = false;
            }
            else {
                this.EntriesLayout.IsVisible = true;
                this.SavingLabel.IsVisible = true;
            }
                
        }

        private void ContentTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {

            // An index of -1 means nothing is selected, and this guard also avoids indexing a null
            // list.
            if (this.ContentTypePicker.SelectedIndex == -1 ||this.viewModel.ContentTypeData == null)
                return;

            // This assumes the picker's items are in the same order as ContentTypeData.
            var selectedContentType = this.viewModel.ContentTypeData[this.ContentTypePicker.SelectedIndex];

            //se suscribe al observable isLoading
            selectedContentType.WhenAnyValue(x => x.IsLoading)
                .Where(x => x == false)
                .Subscribe(x => {
                    // WhenAnyValue emits the current value at once, so an entry that is already
                    // loaded updates the controls immediately.
                    Device.InvokeOnMainThreadAsync(new Action(() => { this.SetTemps(selectedContentType); }));
                });
            
        }

        private void SetTemps(ContentTypeEntry contentType)
        {
            // Because the entries are bound two-way, these values also reach MinTemp and MaxTemp
            // on the view model.
            this.MinTempEntry.Value = contentType.MinTemp;
            this.MaxTempEntry.Value = contentType.MaxTemp;
            this.MinTempUnit.Text = contentType.UnitOfMeasure;
            this.MaxTempUnit.Text = contentType.UnitOfMeasure;

        }

        void CheckSaveButtonValidity()
        {
           
            // With no bounds warning, a minimum of 2 and a maximum of 8 enable the button. A
            // minimum of 8 with a maximum of 2 disables it, and equal values also disable it
            // because the check is strict.
            this.viewModel.WhenAnyValue(
                x => x.BoundsWarn,
                x => x.MinTemp,
                x => x.MaxTemp,
                (x,y,z) => y < z && x == false
                ).Subscribe(x => this.SaveButton.IsEnabled = x);
           
        }

    }
}
