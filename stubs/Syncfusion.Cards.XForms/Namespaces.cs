// Stand-in for the Syncfusion.Xamarin.Cards package (not served here). Telneria imports the namespace
// Syncfusion.XForms.Cards (LocationStepViewModel) but uses no type from it; this internal type makes
// the namespace exist.
namespace Syncfusion.XForms.Cards
{
    internal static class NamespaceMarker { }
}
