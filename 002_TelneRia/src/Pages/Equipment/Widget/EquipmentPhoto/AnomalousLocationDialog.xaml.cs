/*
 * Popup page that binds to the view model it is given and forwards three XAML event handlers to
 * that model's numbered option callbacks. Each call is wrapped in CommonHelper.ManageDoubleClick.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Telneria.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;

namespace Telneria.Pages.Equipment.Widget.EquipmentPhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnomalousLocationDialog : PopupPage
    {
        private readonly AnomalousLocationDialogViewModel _model;

        public AnomalousLocationDialog(AnomalousLocationDialogViewModel vm)
        {
            _model = vm;
            // The binding context is set before the XAML is loaded, so the elements bind to the
            // view model as they are created.
            BindingContext = _model;
            InitializeComponent();
        }

        /// <summary>
        /// Ignores sender and args and runs only the first option callback; handlers two and three
        /// follow the same pattern.
        /// </summary>
        public void EventHandler1(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() => { _model.Opt1Callback(); });
        }

        public void EventHandler2(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() => { _model.Opt2Callback(); });
        }

        public void EventHandler3(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() => { _model.Opt3Callback(); });
        }
    }
}
