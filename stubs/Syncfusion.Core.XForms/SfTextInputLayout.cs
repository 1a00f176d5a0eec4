// Stand-in for the Syncfusion.Xamarin.Core package (not served here): SfTextInputLayout, the
// floating-hint frame around an input view. It holds its settings and its input view; it draws nothing.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }

    /// <summary>Font settings of the hint label.</summary>
    public class LabelStyle : BindableObject { }

    /// <summary>The input view (an Entry, SfNumericTextBox, SfComboBox...) is its content.</summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty =
            BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), string.Empty);
        public static readonly BindableProperty IsHintAlwaysFloatedProperty =
            BindableProperty.Create(nameof(IsHintAlwaysFloated), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty ContainerTypeProperty =
            BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
        public static readonly BindableProperty UnfocusedColorProperty =
            BindableProperty.Create(nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
        public static readonly BindableProperty FocusedStrokeWidthProperty =
            BindableProperty.Create(nameof(FocusedStrokeWidth), typeof(double), typeof(SfTextInputLayout), 2d);
        public static readonly BindableProperty UnfocusedStrokeWidthProperty =
            BindableProperty.Create(nameof(UnfocusedStrokeWidth), typeof(double), typeof(SfTextInputLayout), 1d);
        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), string.Empty);
        public static readonly BindableProperty HintLabelStyleProperty =
            BindableProperty.Create(nameof(HintLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null);
        public static readonly BindableProperty InputViewProperty =
            BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Content = (View)n);

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public bool IsHintAlwaysFloated { get => (bool)GetValue(IsHintAlwaysFloatedProperty); set => SetValue(IsHintAlwaysFloatedProperty, value); }
        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }
        public Color UnfocusedColor { get => (Color)GetValue(UnfocusedColorProperty); set => SetValue(UnfocusedColorProperty, value); }
        public double FocusedStrokeWidth { get => (double)GetValue(FocusedStrokeWidthProperty); set => SetValue(FocusedStrokeWidthProperty, value); }
        public double UnfocusedStrokeWidth { get => (double)GetValue(UnfocusedStrokeWidthProperty); set => SetValue(UnfocusedStrokeWidthProperty, value); }
        /// <summary>
        /// Setting HasError in this stub only stores the flag, unlike the Syncfusion layout, which
        /// then shows ErrorText and draws its border and hint in the error color.
        /// </summary>
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public LabelStyle HintLabelStyle { get => (LabelStyle)GetValue(HintLabelStyleProperty); set => SetValue(HintLabelStyleProperty, value); }

        /// <summary>The wrapped input view; it becomes this view's Content, so it inherits the
        /// binding context and has this layout as parent.</summary>
        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }
    }
}
