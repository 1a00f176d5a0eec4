/*
 * Shows one selection slot as a numbered tile with either the assigned recipe's logo, colour and
 * name, or a placeholder icon and a translated text. The constructor stores the Selection before
 * InitializeComponent and BuildLayout, because BuildLayout reads it at once. SetRecipe later swaps
 * the recipe and redraws, and SetClickEvent attaches a tap handler to the image.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionTmp : ContentView
    {
        public Selection Selection { get; set; }
        public System.Action ClickEvent { get; set; }

        public SelectionTmp(Selection selection)
        {
            Selection = selection;
            InitializeComponent();
            BuildLayout();

        }

        /// <summary>
        /// Each call adds another recognizer, so calling it twice runs both actions on one tap; the
        /// handler invokes the passed action, not the ClickEvent property.
        /// </summary>
        public void SetClickEvent(System.Action clickEvent)
        {
            ClickEvent = clickEvent;
            var gestureImage = new TapGestureRecognizer();
            // add a callback to the Tapped event
            gestureImage.Tapped += (e, o) =>
            {
                clickEvent();
            };

            ImageProduct.GestureRecognizers.Add(gestureImage);

        }
        void BuildLayout()
        {
            // The label shows column plus one, so column 0 is shown as "1".
            Number.Text = (Selection.column +1).ToString() ?? "";
            if (Selection.recipe == null)
            {
                LoadEmptyLayout();
            } else {
                SetRecipeLayout();
            }
            
        }

        /// <summary>
        /// Writes the recipe into the Selection object before redrawing; a null recipe resets the
        /// tile to the placeholder.
        /// </summary>
        internal void SetRecipe(Recipe recipe)
        {
            Selection.recipe = recipe;
            if (recipe == null)
            {
                LoadEmptyLayout();
                return;
            }
            SetRecipeLayout();
        }

        private void SetRecipeLayout()
        {
            Number.Text = (Selection.column + 1).ToString() ?? "";
            ImageProduct.Source = Selection.recipe.logo;
            // firstColor is parsed with Color.FromHex, so it is expected to be a hex colour
            // string.
            ImageProduct.BackgroundColor = Color.FromHex(Selection.recipe.firstColor);
            Description.Text = Selection.recipe.name;
        }

        private void LoadEmptyLayout()
        {
            ImageProduct.Source = ImageSource.FromFile($"ic_close");
            ImageProduct.BackgroundColor = Color.WhiteSmoke;
            Description.Text = TranslationHelper.Translate("generic_no_product");
        }
    }
}
