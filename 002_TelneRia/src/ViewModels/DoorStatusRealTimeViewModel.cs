/*
 * Turns the switch value from the live diagnostic base into the door widget's text and icon:
 * onValueChange maps no value to "not available", zero to closed and anything else to open, then
 * announces IsOpen.
 */
using Telneria.Helpers;
using Telneria.Pages.Equipment.Widget;

namespace Telneria.ViewModels
{
    /// <summary>
    /// A door switch read live over BLE: open (1) or closed (0).
    /// </summary>
    public class DoorStatusRealTimeViewModel : LiveDiagnosticViewModel
    {
        /// <summary>
        /// Both fields start as the no-value case, so the widget shows unknown before any reading
        /// arrives.
        /// </summary>
        private string _textDoorWidget = TranslationHelper.Translate("generic_na").ToUpper();
        private string _doorStatusIcon = "door_status_unknown";

        public DoorStatusRealTimeViewModel(BleDiagnosticConfiguration diagnosticConfiguration) : base(diagnosticConfiguration)
        {
        }

        /// <summary>
        /// The widget that shows this door, set by the widget itself.
        /// </summary>
        public DoorStatusRealTimeWidget PageBuilder { get; internal set; }

        /// <summary>
        /// Any nonzero value counts as open, so a reading of 2 shows the door open just like 1.
        /// </summary>
        public bool IsOpen => Value.HasValue && Value.Value != 0;

        public string TextDoorWidget
        {
            get => _textDoorWidget;
            set => SetValue(ref _textDoorWidget, value);
        }

        public string DoorStatusIcon
        {
            get => _doorStatusIcon;
            set => SetValue(ref _doorStatusIcon, value);
        }

        protected override void onValueChange()
        {
            base.onValueChange();
            if (!Value.HasValue)
            {
                TextDoorWidget = TranslationHelper.Translate("generic_na").ToUpper();
                DoorStatusIcon = "door_status_unknown";
            }
            else
            {
                TextDoorWidget = TranslationHelper.Translate(IsOpen ? "generic_open" : "generic_closed").ToUpper();
                DoorStatusIcon = IsOpen ? "door_status_open" : "door_status_closed";
            }

            // IsOpen is computed from Value and has no setter, so its change is announced here by
            // hand.
            OnPropertyChanged(nameof(IsOpen));
        }
    }
}
