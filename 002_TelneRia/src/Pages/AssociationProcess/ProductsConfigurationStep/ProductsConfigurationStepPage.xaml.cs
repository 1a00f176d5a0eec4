using System;

using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels.AssociationProcess;
using Telneria.Templates.ValbeVan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.ProductsConfigurationStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsConfigurationStepPage : ContentPage
    {
        #region Properties
        private ProductsConfigurationViewModel ViewModel { get; }
        private ProductsWidgetTmp prodWidget { get; set; }
        #endregion

        public ProductsConfigurationStepPage(ProductsConfigurationViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            InitializeComponent();

            // The close icon is shown only when the page runs inside an association process.
            CloseProcessImage.IsVisible = ViewModel.Process != null;

            Init();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// This is async void and started from the constructor without awaiting, so the page
        /// appears before loading ends and the caller cannot observe exceptions.
        /// </summary>
        private async void Init()
        {
            var hasLoadedPlanogram = await ViewModel.LoadPlanogram();
            // Recipes are loaded only if the planogram loaded. If either load fails, no selector
            // or editors are built and the page shows only the bound error state.
            if (hasLoadedPlanogram)
                hasLoadedPlanogram = await ViewModel.LoadRecipes();

            if (hasLoadedPlanogram)
            {
                BuildRecipesSelector();

                foreach (var dispenser in ViewModel.Planogram.dispensers)
                {
                    // The picker taps and Save act through prodWidget: the widget whose tile was
                    // tapped last (every widget holds the same planogram).
                    ProductsWidgetTmp widget = null;
                    ProductsContainer.Children.Add(prodWidget = widget = new ProductsWidgetTmp(ViewModel.Planogram, dispenser, () =>
                    {
                        prodWidget = widget;
                        RecipesScroll.IsVisible = true;
                    }));
                }
            }
        }

        private Image GetRecipeSelectorImage(Recipe recipe)
        {
            return new Image()
            {
                Source = recipe != null ? recipe.logo : "ic_close",
                BackgroundColor = recipe != null ? Color.FromHex(recipe.firstColor) : Color.WhiteSmoke,
                HeightRequest = 100,
                WidthRequest = 100
            };
        }

        private void BuildRecipesSelector()
        {
            //Add hide button
            var image = GetRecipeSelectorImage(null);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Passing null clears the recipe from the current selection. This first tile is
                // the close option.
                prodWidget.SetRecipeToClickedSelection(null);
                RecipesScroll.IsVisible = false;
            };
            image.GestureRecognizers.Add(tapGestureRecognizer);
            RecipesSelector.Children.Add(image);

            foreach (var recipe in ViewModel.Recipes)
            {
                var recipeImage = GetRecipeSelectorImage(recipe);

                var recipeTapGestureRecognizer = new TapGestureRecognizer();
                // The foreach variable is fresh on each pass, so each handler applies its own
                // recipe rather than the last one.
                recipeTapGestureRecognizer.Tapped += (s, e) =>
                {
                    prodWidget.SetRecipeToClickedSelection(recipe);
                    RecipesScroll.IsVisible = false;
                    prodWidget.BoldElement(null);
                };
                recipeImage.GestureRecognizers.Add(recipeTapGestureRecognizer);
                RecipesSelector.Children.Add(recipeImage);
            }
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                if (ViewModel.Process != null)
                    ViewModel.Process.CloseProcess();
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                //Au premier démarrage
                if (ViewModel.Process == null)
                    App.NavigationService.GoBack(1, true);
                //Depuis le processus d'association
                else
                    ViewModel.Process.Previous(ProductsConfigurationViewModel.TAG);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);

            // Returning true stops the default back navigation, so the hardware back button
            // follows the same path as the arrow.
            return true;
        }

        void OnSaveClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // This saves the planogram held by the widget referenced by prodWidget.
                ViewModel.PatchPlanogram(prodWidget.Planogram);
            });
        }
    }
}
