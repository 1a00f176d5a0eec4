using Rg.Plugins.Popup.Pages;
using Telneria.ViewModels.EquipmentPageVM.Widgets;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.OperationsWidget
{
    /// <summary>
    /// The blocking popup shown while the device is uninstalled from the equipment: it starts the
    /// uninstall when it appears and shows its progress; the view model closes it.
    /// </summary>
    public class UninstallDeviceDialog : PopupPage
    {
        private readonly EquipmentOperationsViewModel _model;
        private bool _started;

        public UninstallDeviceDialog(EquipmentOperationsViewModel model)
        {
            BindingContext = _model = model;
            CloseWhenBackgroundIsClicked = false;

            var text = new Label { HorizontalTextAlignment = TextAlignment.Center };
            text.SetBinding(Label.TextProperty, nameof(EquipmentOperationsViewModel.UninstallingDeviceText));
            var indicator = new ActivityIndicator();
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(EquipmentOperationsViewModel.IsActivityIndicatorRun));
            indicator.SetBinding(IsVisibleProperty, nameof(EquipmentOperationsViewModel.IsActivityIndicatorRun));

            Content = new Frame
            {
                Margin = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { indicator, text } }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_started)
            {
                return;
            }

            _started = true;
            _model.DisassociateProcedure();
        }

        protected override bool OnBackButtonPressed()
        {
            // The uninstall cannot be left half-way.
            return true;
        }
    }
}
