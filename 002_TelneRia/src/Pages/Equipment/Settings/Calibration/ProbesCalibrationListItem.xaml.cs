/*
 * A list cell bound to one CalibrationInfo: when the user finishes typing in the offset box, the
 * number is applied as the new offset and an event reports whether that offset is valid.
 */
using System;
using Telneria.ViewModels.EquipmentPageVM.Calibration;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings.Calibration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProbesCalibrationListItem : ViewCell
    {
        /// <summary>
        /// Default is null and the completed handler reads Info directly, so Info must be bound
        /// before any entry is finished.
        /// </summary>
        public static readonly BindableProperty InfoProperty =
            BindableProperty.Create("Info", typeof(CalibrationInfo), typeof(ProbesCalibrationListItem),
                null, BindingMode.TwoWay);

        public ProbesCalibrationListItem()
        {
            InitializeComponent();
        }

        public CalibrationInfo Info
        {
            get => (CalibrationInfo) GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        public event EventHandler<bool> OnInvalidInserted;

        private void SfNumericTextBox_OnCompleted(object sender, EventArgs e)
        {
            double enteredOffset = (double) OffsetTextBox.Value;

            Info.ChangeOffset(enteredOffset);

            // ValidOffset is read after ChangeOffset, so listeners get the validity of the value
            // just applied.
            OnInvalidInserted?.Invoke(this, Info.ValidOffset);
        }
    }
}
