/*
 * Menu page that builds its view model from a mask in Init, binds it, and passes each tapped list
 * index to it.
 */
using Telneria.Pages.Main.Flyout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutMenu : ContentPage
    {
        private FlyoutMenuViewModel _model;

        public FlyoutMenu()
        {
            Title = "Telneria";
            InitializeComponent();
        }

        /// <summary>
        /// Call before any item is tapped, because OnItemTapped uses the view model this creates;
        /// the item list is filled before alert lookup starts.
        /// </summary>
        public void Init(IFlyoutMenuMask mask)
        {
            BindingContext = _model = new FlyoutMenuViewModel(mask);
            _model.InitItemList();
            _model.StartLookingForAlerts();
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Desmarca item seleccionado
            LV.SelectedItem = null;

            // Si el índice es válido...
            if (e.ItemIndex >= 0)
            {
                // Llama al método select
                _model.Select(e.ItemIndex);
            }
        }
    }
}
