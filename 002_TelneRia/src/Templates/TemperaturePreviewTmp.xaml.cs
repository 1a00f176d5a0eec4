/*
 * Shows a temperature preview for one diagnostic by binding its XAML layout to a view model built
 * from that diagnostic and a time zone name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Models.Api;
using Telneria.ViewModels;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperaturePreviewTmp : ContentView
    {
        public TemperaturePreviewTmp(Diagnostic diagnostic, String timeZoneName)
        {
            InitializeComponent();
            // Both constructor arguments go only to the view model, which the XAML bindings read
            // from.
            BindingContext = new EquipmentListTemperatureViewModel(diagnostic, timeZoneName);
        }
    }
}
