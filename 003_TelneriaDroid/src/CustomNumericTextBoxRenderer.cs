/*
 * Registers an Android renderer for the Syncfusion numeric text box. Once the native control
 * exists and is an EditText, the renderer switches its keyboard to the phone input class.
 */
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfNumericTextBox.XForms.Droid;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Xamarin.Forms;
using Telneria.Droid;


[assembly: ExportRenderer(typeof(SfNumericTextBox), typeof(CustomNumericTextBoxRenderer))]
namespace Telneria.Droid
{
    class CustomNumericTextBoxRenderer : SfNumericTextBoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SfNumericTextBox> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var view = this.Control as Android.Widget.EditText;
                // Controls that are not EditText keep their default input type.
                if (view != null)
                {
                    view.InputType = Android.Text.InputTypes.ClassPhone;
                }
            }
        }
    }
}
