/*
 * Xamarin.Forms content view whose XAML layout binds to a caller-supplied view model.
 */
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesIndexesWidget : ContentView
    {
        public SalesIndexesWidget(SalesIndexesWidgetCardsViewModel vm)
        {
            // The context is set before the XAML loads, so bindings resolve against the view model
            // when first applied.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
