/*
 * Shows a message in red text inside a red-bordered frame with a pale red fill and no shadow.
 * Setting ErrorText updates the label through a binding.
 */
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>A red-bordered frame that shows a message (an error a form got back).</summary>
    public class OutputErrorFrame : Frame
    {
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(OutputErrorFrame));

        public OutputErrorFrame()
        {
            HasShadow = false;
            BorderColor = Color.Red;
            BackgroundColor = Color.FromHex("#FDECEA");
            Padding = new Thickness(10);
            Margin = new Thickness(0, 10);

            var label = new Label { TextColor = Color.Red, FontSize = 14 };
            // The source is this frame, so the binding works whatever BindingContext the frame
            // takes from its page.
            label.SetBinding(Label.TextProperty, new Binding(nameof(ErrorText), source: this));
            Content = label;
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }
    }
}
