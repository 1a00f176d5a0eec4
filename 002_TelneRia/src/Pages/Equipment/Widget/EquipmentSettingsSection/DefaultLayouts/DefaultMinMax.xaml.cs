/*
 * Shows a min/max settings section: it accepts only MIN_MAX items, binds a view model built from
 * the item, and on save reloads only if sending the data succeeded.
 */
using System;
using System.Threading.Tasks;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultMinMax : ContentView, ISectionWidget
    {
        private readonly DefaultMinMaxViewModel _model;
        private readonly Func<Task<bool>> _reload;
        
        public DefaultMinMax(SectionItem sectionItem, Func<Task<bool>> reload)
        {
            _reload = reload;
            // Runs before the view model and XAML are created, so a wrong layout throws without
            // building any UI.
            if (sectionItem.GetLayout() != SectionItem.LayoutType.MIN_MAX)
            {
                throw new WrongSectionWidgetException(this, sectionItem);
            }

            BindingContext = _model = new DefaultMinMaxViewModel(sectionItem);
            
            InitializeComponent();
        }

        private async void OnSaved(object sender, EventArgs e)
        {
            if (await _model.SendData())
            {
                await _reload.Invoke();
            }
        }
        
        /// <summary>
        /// Passes a new item to the existing model without rebuilding the view or rechecking its
        /// layout.
        /// </summary>
        public void LoadSection(SectionItem item)
        {
            _model.LoadSection(item);
        }
    }
}
