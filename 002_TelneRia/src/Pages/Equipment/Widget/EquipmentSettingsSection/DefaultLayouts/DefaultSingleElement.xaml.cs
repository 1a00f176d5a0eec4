/*
 * Shows one settings section item through a view model, saves it in the save handler and then
 * calls the supplied reload callback.
 */
using System;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultSingleElement : ContentView, ISectionWidget
    {
        private readonly DefaultSingleElementViewModel _model;
        private readonly Func<Task<bool>> _reload;

        public DefaultSingleElement(SectionItem sectionItem, Func<Task<bool>> reload)
        {
            _reload = reload;
            // The view model is the binding context before the XAML loads.
            BindingContext = _model = new DefaultSingleElementViewModel(sectionItem);
            InitializeComponent();
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            // Reload runs only when SendData reports success.
            if (await _model.SendData()) await _reload();
        }

        /// <summary>
        /// Passes the new item to the existing view model instead of replacing the binding context.
        /// </summary>
        public void LoadSection(SectionItem item)
        {
            _model.LoadSection(item);
        }
    }
}
