/*
 * Shows a generic-array section item as a row of editable text boxes, one per data value, and
 * switches between viewing and editing with one button. The constructor rejects items of another
 * layout, then binds a view model and builds the boxes. Each box reports edits back to the view
 * model by its index. The second button press submits the data, ends editing and, only if
 * submission succeeded, awaits the reload callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultGenericArray : ContentView, ISectionWidget
    {
        private readonly DefaultGenericArrayViewModel _model;
        private readonly Func<Task<bool>>             _reload;

        public DefaultGenericArray(SectionItem item, Func<Task<bool>> reload)
        {
            // The check runs before any field is set, so a mismatched item never yields a
            // half-built view.
            if (item.GetLayout() != SectionItem.LayoutType.GENERIC_ARRAY) throw new WrongSectionWidgetException(this, item);
            _reload       = reload;
            BindingContext = _model = new DefaultGenericArrayViewModel(item);

            // This must run before TextBoxesLayout is used, since the named element is only
            // created here.
            InitializeComponent();

            //Adds all elements within the generic array
            TextBoxesLayout.Children.AddRange(item.Data.Values.Select((i, index) =>
                                                                  new DefaultGenericArrayViewModel.SingleInputTextBox(index,
                                                                                                                      i.Value.Value.Value,
                                                                                                                      i.Value.Value.AdditionalData.UnitOfMeasure,
                                                                                                                      UpdateValue)));
        }

        /// <summary>
        /// The index is the box's position from the constructor's Select, so the first value is 0.
        /// </summary>
        private void UpdateValue(int i, string v) { _model.UpdateValue(i, v); }

        /// <summary>
        /// Editing stops whether or not the submission succeeded.
        /// </summary>
        private async void ButtonClicked(object sender, EventArgs args)
        {
            //Starts editing
            if(!_model.Editing) _model.StartEditing();
            else
            {
                //Tries to submit
                var submit = await _model.SendData();

                //Stops editing
                _model.StopEditing();

                //Reload
                if (submit) await _reload();
            }
        }

        public void LoadSection(SectionItem item) { _model.LoadSection(item); }
    }
}
