/*
 * Shows one ranking as a vertical stack of medal, position and caption. Update rewrites all three
 * whenever any of the four bindable properties changes. The constructor calls Update once, so a
 * new control shows "-" for its default position 0.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>
    /// One ranking of the sales widget: the position, what it ranks against, and a medal for the first three.
    /// </summary>
    public class RankStats : ContentView
    {
        /// <summary>
        /// The default is 0, which Update treats as no rank, the same as any negative value.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position), typeof(int), typeof(RankStats), 0, propertyChanged: Changed);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(RankStats), null, propertyChanged: Changed);

        public static readonly BindableProperty HasMedalProperty = BindableProperty.Create(
            nameof(HasMedal), typeof(bool), typeof(RankStats), false, propertyChanged: Changed);

        public static readonly BindableProperty MedalProperty = BindableProperty.Create(
            nameof(Medal), typeof(string), typeof(RankStats), null, propertyChanged: Changed);

        private readonly Label _position = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
        private readonly Image _medal = new Image { WidthRequest = 24, HeightRequest = 24 };
        private readonly Label _text = new Label { FontSize = 11, HorizontalTextAlignment = TextAlignment.Center };

        public RankStats()
        {
            // No orientation is given, so the stack is vertical with the medal on top.
            Content = new StackLayout { Children = { _medal, _position, _text } };
            Update();
        }

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public bool HasMedal { get => (bool)GetValue(HasMedalProperty); set => SetValue(HasMedalProperty, value); }

        public string Medal { get => (string)GetValue(MedalProperty); set => SetValue(MedalProperty, value); }

        /// <summary>
        /// All four properties share this callback, so any change refreshes the three views
        /// together.
        /// </summary>
        private static void Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((RankStats)bindable).Update();
        }

        private void Update()
        {
            // For example, Position 3 gives "3°", while 0 or -2 give "-". Invariant culture keeps
            // the digits the same in every locale.
            _position.Text = Position > 0 ? Position.ToString(CultureInfo.InvariantCulture) + "°" : "-";
            _text.Text = Text;
            // The medal shows only when HasMedal is set and Medal names an image. Its source is
            // still assigned while it is hidden.
            _medal.IsVisible = HasMedal && !string.IsNullOrEmpty(Medal);
            _medal.Source = string.IsNullOrEmpty(Medal) ? null : Medal;
        }
    }
}
