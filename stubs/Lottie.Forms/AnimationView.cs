// Stand-in for Com.Airbnb.Xamarin.Forms.Lottie (not served here): the animation view keeps which
// animation it shows and plays nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource { AssetOrBundle, Url, EmbeddedResource, Json, Stream }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(object), typeof(AnimationView), null);

        public static readonly BindableProperty AnimationSourceProperty = BindableProperty.Create(
            nameof(AnimationSource), typeof(AnimationSource), typeof(AnimationView), AnimationSource.AssetOrBundle);

        public object Animation
        {
            get => GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public AnimationSource AnimationSource
        {
            get => (AnimationSource)GetValue(AnimationSourceProperty);
            set => SetValue(AnimationSourceProperty, value);
        }
    }
}
