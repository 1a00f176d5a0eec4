/*
 * Builds the sales card widget from its compiled XAML and binds its layout to the given view
 * model.
 */
using FontAwesome;
using ImageCircle.Forms.Plugin.Abstractions;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Templates;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Easing = Xamarin.Forms.Easing;
 
namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesWidget
    {
        public SalesWidget(SalesWidgetCardsViewModel vm)
        {
            // Set before InitializeComponent so elements created from the XAML inherit the view
            // model as they are built, rather than binding first to no context.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
