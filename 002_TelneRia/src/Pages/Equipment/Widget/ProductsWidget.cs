/*
 * Shows one ProductsWidgetTmp per dispenser in the view model's planogram and passes taps to the
 * caller's action only while the planogram can be modified, with the tap wrapped in
 * CommonHelper.ManageDoubleClick.
 */
using System;
using Telneria.Templates.ValbeVan;
using Telneria.Templates;
using ImageCircle.Forms.Plugin.Abstractions;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Telneria.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsWidget : ContentView
    {
        public ProductsWidget(ProductsConfigurationViewModel productsConfigurationViewModel, Action onWidgetClicked)
        {
            BindingContext = ProductsConfigurationViewModel = productsConfigurationViewModel;
            OnWidgetClicked = onWidgetClicked;

            InitializeComponent();

            // Must follow InitializeComponent, since it fills ProductsWidgetContainer created from
            // the XAML.
            BuildLayout();
        }

        private ProductsConfigurationViewModel ProductsConfigurationViewModel { get; }
        private Action OnWidgetClicked { get; }

        private void BuildLayout()
        {
            // Clearing first keeps a repeated build from adding a second set of dispenser views.
            ProductsWidgetContainer.Children.Clear();

            foreach (var dispenser in ProductsConfigurationViewModel.Planogram.dispensers)
            {
                // Each dispenser view gets an empty callback.
                ProductsWidgetContainer.Children.Add(new ProductsWidgetTmp(ProductsConfigurationViewModel.Planogram, dispenser, () => { }));
            }
        }

        private void OnWidgetClickedEvent(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // When modification is not allowed, the tap is ignored.
                if (ProductsConfigurationViewModel.CanModifyPlanogram)
                {
                    OnWidgetClicked.Invoke();
                }
            });
        }
    }
}
