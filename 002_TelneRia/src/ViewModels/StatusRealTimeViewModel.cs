using Telneria.Helpers;
using Telneria.Pages.Equipment.Widget;

namespace Telneria.ViewModels
{
    /// <summary>
    /// An input switch (e.g. the compressor) read live over BLE: on (non-zero) or off (0).
    /// </summary>
    public class StatusRealTimeViewModel : LiveDiagnosticViewModel
    {
        private string _textDoorWidget = TranslationHelper.Translate("generic_na").ToUpper();
        private string _statusLabel = string.Empty;

        public StatusRealTimeViewModel(BleDiagnosticConfiguration diagnosticConfiguration) : base(diagnosticConfiguration)
        {
        }

        /// <summary>
        /// The widget that shows this input, set by the widget itself.
        /// </summary>
        public RealTimeStatusWidget PageBuilder { get; internal set; }

        public bool IsOn => Value.HasValue && Value.Value != 0;

        public string TitleWidget => WidgetTitle;

        /// <summary>
        /// ON, OFF or not available.
        /// </summary>
        public string TextDoorWidget
        {
            get => _textDoorWidget;
            set => SetValue(ref _textDoorWidget, value);
        }

        public string StatusLabel
        {
            get => _statusLabel;
            set => SetValue(ref _statusLabel, value);
        }

        protected override void onValueChange()
        {
            base.onValueChange();
            TextDoorWidget = !Value.HasValue
                ? TranslationHelper.Translate("generic_na").ToUpper()
                : TranslationHelper.Translate(IsOn ? "generic_on" : "generic_off").ToUpper();
            StatusLabel = DiagnosticConfiguration?.diagnosticType?.name;
            OnPropertyChanged(nameof(IsOn));
        }
    }
}
