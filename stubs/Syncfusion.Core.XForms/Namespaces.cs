// Stand-in for the Syncfusion.Xamarin.Core package (not served here). Telneria imports the namespace
// Syncfusion.XForms (SalesByWeeksWidget) but uses no type from it; this internal type makes the
// namespace exist.
namespace Syncfusion.XForms
{
    internal static class NamespaceMarker { }
}
