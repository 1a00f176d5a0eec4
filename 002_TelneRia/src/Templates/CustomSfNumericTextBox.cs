/*
 * Subclasses the Syncfusion numeric text box without adding any members.
 */
using Syncfusion.SfNumericTextBox.XForms;

namespace Telneria.Templates
{
    public class CustomSfNumericTextBox: SfNumericTextBox
    {
    }
}
