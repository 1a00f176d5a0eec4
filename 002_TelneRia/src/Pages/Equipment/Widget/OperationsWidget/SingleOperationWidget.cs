using System;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.OperationsWidget
{
    /// <summary>
    /// One row of the operations menu: its name; a tap hands the name to the menu.
    /// </summary>
    public class SingleOperationWidget : ContentView
    {
        private readonly Action<string> _onSelected;

        public SingleOperationWidget(string option, Action<string> onSelected)
        {
            Option = option;
            _onSelected = onSelected;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Select();
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 12),
                Children =
                {
                    new Label { Text = option, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center },
                    new Label { Text = ">", VerticalOptions = LayoutOptions.Center }
                },
                GestureRecognizers = { tap }
            };
        }

        public string Option { get; }

        /// <summary>
        /// Runs what a tap on the row runs.
        /// </summary>
        public void Select()
        {
            _onSelected?.Invoke(Option);
        }
    }
}
