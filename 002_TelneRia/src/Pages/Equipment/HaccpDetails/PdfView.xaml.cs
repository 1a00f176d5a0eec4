/*
 * A page whose binding context is set to the supplied view model before its compiled XAML layout
 * is loaded.
 */
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfView : ContentPage
    {
        public PdfView(PdfViewModel vm)
        {
            this.BindingContext = vm;
            InitializeComponent();
        }
    }
}
