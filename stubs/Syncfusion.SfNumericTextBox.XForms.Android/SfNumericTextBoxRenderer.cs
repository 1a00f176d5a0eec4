// Stand-in for Syncfusion.SfNumericTextBox.XForms.Android (the Android assembly of the Syncfusion numeric
// text box), which no registry here serves and which needs Android: the renderer the app derives from, whose
// native control is an EditText.
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Syncfusion.SfNumericTextBox.XForms.Droid
{
    public class SfNumericTextBoxRenderer : ViewRenderer<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox, EditText>
    {
#pragma warning disable CS0618
        public SfNumericTextBoxRenderer() { }
#pragma warning restore CS0618
        public SfNumericTextBoxRenderer(Context context) : base(context) { }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }
}
