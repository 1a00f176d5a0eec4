/*
 * Renders a rating as a horizontal row of small framed stars filled with the Accent color. Setting
 * Value raises a property change and rebuilds every child. Value is scaled by five: the whole part
 * gives full stars, any fraction gives one partly filled star, and empty stars pad the row to
 * five.
 */
using Xamarin.Forms;

namespace Telneria.Pages.Productivity.Widgets
{
    public class ProductivityRankStars : StackLayout
    {
        private const double Tolerance = 0.001;

        private double _value;

        public ProductivityRankStars()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 1;
        }

        public double Value {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
                Update();
            }
        }

        private void Update()
        {
            Children.Clear();
            var list = new System.Collections.Generic.List<RankStar>();
            var dec = Value * 5;
            // A zero value (within Tolerance) or any negative value yields five empty stars and
            // returns early.
            if (System.Math.Abs(Value) < Tolerance || Value < 0) {
                for (int i = 0; i < 5; i++) {
                    list.Add(new RankStar(0));
                }
                foreach (var rankStar in list) {
                    Children.Add(rankStar);
                }
                return;
            }
            // Example: Value 0.55 gives dec 2.75, so intMax is 2 and dec2 is 0.75. That makes two
            // full stars, one three-quarter star, then two empty ones.
            var intMax = (int)dec;
            var dec2 = dec - intMax;

            for (var i = 0; i < intMax; i++) {
                list.Add(new RankStar(1));
            }
            // A zero fraction adds no partial star, leaving that slot to the padding loop.
            if ((dec2 * 10 % 10) != 0) {
                list.Add(new RankStar(dec2));
            }
            // Padding starts at the current count, so a Value above one yields more than five full
            // stars and no empty ones.
            for (var i = list.Count; i < 5; i++) {
                list.Add(new RankStar(0));
            }
            foreach (var rankStar in list) {
                Children.Add(rankStar);
            }
        }

        /// <summary>
        /// A Dim-sized square frame whose Accent box is Dim times value wide, so 0 is empty and 1
        /// is full. It reads "Accent" from the current Application resources.
        /// </summary>
        class RankStar : Frame
        {
            private const float Dim = 10f;

            public RankStar(double value)
            {
                HasShadow = false;
                HeightRequest = Dim;
                WidthRequest = Dim;
                BorderColor = Color.Gray;
                CornerRadius = 2;
                Padding = 2;
                var box = new BoxView {
                    CornerRadius = 2,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = (Color)(Application.Current.Resources["Accent"]),
                    WidthRequest = Dim * value,
                    HeightRequest = Dim,
                };
                Content = box;
            }
        }
    }
}
