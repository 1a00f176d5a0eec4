/*
 * Shows a DiagnosticViewModel through XAML bindings by making the passed view model this view's
 * binding context.
 */
using Telneria.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusWidget : ContentView
    {
        public StatusWidget(DiagnosticViewModel diagnosticView)
        {
            InitializeComponent();

            // Child elements built by InitializeComponent inherit this context, so their bindings
            // read from this view model.
            BindingContext = diagnosticView;
        }
    }
}
