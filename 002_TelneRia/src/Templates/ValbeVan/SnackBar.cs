using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    /// <summary>
    /// A short message at the bottom of a page: it fades in, stays for the given time, fades out
    /// and removes itself from its parent layout.
    /// </summary>
    public class SnackBar : Frame
    {
        public SnackBar(string message, int durationMilliseconds)
        {
            Message = message;
            DurationMilliseconds = durationMilliseconds;
            BackgroundColor = Color.FromHex("#323232");
            CornerRadius = 4;
            HasShadow = true;
            Padding = new Thickness(16, 12);
            Margin = new Thickness(10);
            VerticalOptions = LayoutOptions.End;
            Opacity = 0;
            Content = new Label { Text = message, TextColor = Color.White, FontSize = 14 };
        }

        public string Message { get; }

        public int DurationMilliseconds { get; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                Show();
            }
        }

        private async void Show()
        {
            await this.FadeTo(1, 250);
            await Task.Delay(DurationMilliseconds);
            await this.FadeTo(0, 250);
            if (Parent is Layout<View> layout)
            {
                layout.Children.Remove(this);
            }
        }
    }
}
