/*
 * Shows a set-point control that parses and checks the user's value, sends it through its view
 * model, and raises OnReload after a successful send. The model moves from loading to success or
 * error as each send finishes.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentSetPointWidget : ContentView
    {
        private readonly EquipmentSetPointViewModel _model;

        public event EventHandler OnReload;

        public EquipmentSetPointWidget()
        {
            // The model is assigned before InitializeComponent so the XAML bindings resolve
            // against it.
            BindingContext = _model = new EquipmentSetPointViewModel();

            _model.SetSuccess();

            InitializeComponent();
        }

        private async void OnUserValueChanged(object sender, EventArgs eventArgs)
        {
            // A lone minus sign cannot parse yet, so it is skipped without the bounce.
            if (_model.UserValue == null || _model.UserValue == "-")
            {
                return;
            }

            // Invariant culture without AllowThousands means "1.5" parses but "1,5" fails and
            // bounces.
            if (!double.TryParse(_model.UserValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || !_model.IsValidValue(value))
            {
                Helpers.AnimationHelper.AppleBounce(G, this);
                return;
            }

            _model.SetLoading();

            var res = await _model.SendUserValue();
            // The loading state lasts the send time plus one second, whatever the result.
            await Task.Delay(1000);

            if (res)
            {
                OnReload?.Invoke(this, EventArgs.Empty);
                _model.SetSuccess();
            }
            else
            {
                _model.SetError();
            }
        }

        public void LoadSection(SectionItem sectionItem)
        {
            _model.LoadSection(sectionItem);
        }
    }
}
