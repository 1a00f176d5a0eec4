/*
 * Shows one Equipment item as a bound card and, on tap, hands that item to the supplied callback
 * through CommonHelper.ManageDoubleClick.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentTmp : ContentView
    {
        /// <summary>
        /// onClick must not be null, since the tap handler invokes it unchecked.
        /// </summary>
        public EquipmentTmp(Equipment eq, Action<Equipment> onClick)
        {
            Equipment = eq;
            OnClick = onClick;

            // Set before InitializeComponent, so the XAML bindings see eq as soon as they are
            // created.
            this.BindingContext = eq;

            InitializeComponent();
        }

        private Equipment Equipment { get; }
        private Action<Equipment> OnClick { get; }

        private void OnCardTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(
                () =>
                {
                    OnClick(Equipment);
                }
            );
        }
    }
}
