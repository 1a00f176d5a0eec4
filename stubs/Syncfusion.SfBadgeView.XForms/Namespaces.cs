// Stand-in for the Syncfusion.Xamarin.SfBadgeView package (not served here). Telneria imports the
// namespace Syncfusion.SfBadgeView.XForms (AlarmsListPage.Layout) but uses no type from it; this internal
// type makes the namespace exist.
namespace Syncfusion.SfBadgeView.XForms
{
    internal static class NamespaceMarker { }
}
