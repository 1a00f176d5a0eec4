/*
 * Builds a card for one dispenser: a title, an icon and one SelectionTmp per dispenser selection,
 * placed in a wrapping row. Clicking a selection records it as ClickedSelection, runs the caller's
 * callback and highlights that selection. SetRecipeToClickedSelection then gives a recipe to the
 * recorded selection and clears the record, so each call must follow a fresh click.
 */
using System;
using System.Collections.Generic;
using Telneria.Models.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.String;

namespace Telneria.Templates.ValbeVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsWidgetTmp : ContentView
    {
        private List<SelectionTmp> selections = new List<SelectionTmp>();

        public ProductsWidgetTmp(Planogram planogram, Dispenser dispenser, Action onElementClickedList)
        {
            Planogram = planogram;
            Dispenser = dispenser;
            OnElementClickedList = onElementClickedList;
            InitializeComponent();

            BuildDispenserLayout(dispenser);
        }

        public Planogram Planogram { get; set; }
        public Dispenser Dispenser { get; set; }
        private Action OnElementClickedList { get; }
        private SelectionTmp ClickedSelection { get; set; }

        public string ImageSource
        {
            get
            {
                // A null dispenser and a non-tower dispenser both get the flowmeter icon.
                if (!(Dispenser?.IsTower ?? false)) return "ic_flowmeter";
                return "ic_tower";
            }
        }

        public void SetRecipeToClickedSelection(Recipe recipe)
        {
            ClickedSelection.SetRecipe(recipe);
            // Clearing the record means a recipe is applied at most once per click.
            ClickedSelection = null;
        }

        private void BuildDispenserLayout(Dispenser d)
        {
            // The list and the container are reset, so rebuilding does not add the same selections
            // twice.
            selections = new List<SelectionTmp>();
            Dispenser = d;
            ParentContainer.Children.Clear();
            // The index is shown one-based. For example, index 0 shows as the type name followed
            // by 1.
            TitleText.Text = $"{d.prettyStringDispenserType()} {d.index + 1}";

            var flex = new FlexLayout
            {
                JustifyContent = FlexJustify.SpaceAround,
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                HorizontalOptions = LayoutOptions.Center,
                AlignItems = FlexAlignItems.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            foreach (var selection in d.selections)
            {
                var s = new SelectionTmp(selection);
                s.SetClickEvent(() =>
                {
                    // The selection is recorded before the callback runs, so a
                    // SetRecipeToClickedSelection call made from inside the callback reaches this
                    // selection.
                    ClickedSelection = s;
                    OnElementClickedList();
                    BoldElement(s);
                });
                selections.Add(s);
                flex.Children.Add(s);
            }

            Icon.Source = ImageSource;
            ParentContainer.Children.Add(flex);
        }

        public void BoldElement(SelectionTmp selection)
        {
            // The matching selection turns light gray and every other one turns transparent. A
            // selection that is not in the list leaves all of them transparent.
            foreach (var s in selections)
                if (s.Equals(selection))
                    selection.BackgroundColor = Color.LightGray;
                else
                    s.BackgroundColor = Color.Transparent;
        }
    }
}
