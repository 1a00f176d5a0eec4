/*
 * Builds a compiled XAML content view whose bindings read from the view model passed to its
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using Telneria.ViewModels;
using Syncfusion.XForms;
using Telneria.Services;
using System.Resources;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesByWeeksWidget : ContentView
    {
        public SalesByWeeksWidget(WeekDaySalesWidgetCardsViewModel vm)
        {
            // Set before InitializeComponent so bindings created while the XAML loads resolve
            // against this view model at once.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
