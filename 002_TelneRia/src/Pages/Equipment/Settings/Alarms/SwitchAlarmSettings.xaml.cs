/*
 * Builds a switch alarm settings view bound to the given view model, fills its state combo box
 * with two translated labels, and routes both tap and switch events into the view model's Toggle
 * method.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.ViewModels.AlarmsConfiguration;
using Telneria.Helpers;

namespace Telneria.Pages.Equipment.Settings.Alarms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchAlarmSettings : ContentView
    {
        public readonly string GENERALY_CLOSED = TranslationHelper.Translate("normally_closed");
        public readonly string GENERALY_OPEN = TranslationHelper.Translate("normally_open");

        public SwitchAlarmSettings(SwitchAlarmParametersSettingsViewModel viewModel)
        {
            BindingContext = viewModel;
            // RenderOptions must run after this call, because StateComboBox is only assigned once
            // the XAML is loaded.
            InitializeComponent();
            RenderOptions();
        }

        void RenderOptions()
        {
            LinkedList<string> options = new LinkedList<string>();
            // Insertion order sets display order: the closed label comes first, then the open
            // label.
            options.AddLast(GENERALY_CLOSED);
            options.AddLast(GENERALY_OPEN);
            this.StateComboBox.DataSource = options;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                SwitchAlarmParametersSettingsViewModel viewModel = (BindingContext as SwitchAlarmParametersSettingsViewModel);
                // An inactive alarm is always switched on by a tap; an active one is handled by
                // the argument-free Toggle overload.
                if (!viewModel.Active)
                {
                    viewModel.Toggle(true);
                    return;
                }
                viewModel.Toggle();
            }
            );
        }

        /// <summary>
        /// The switch's new value is passed through unchanged, so the BindingContext must still be
        /// a SwitchAlarmParametersSettingsViewModel.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as SwitchAlarmParametersSettingsViewModel).Toggle(e.Value);
        }

    }
}
