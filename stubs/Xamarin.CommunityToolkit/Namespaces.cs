// Stand-in for Xamarin.CommunityToolkit (not served here). The app imports these namespaces
// (LabelTitle.xaml.cs aliases Effects; AlarmDetailsPage.QueryProperties, StatusWidget, AlarmsListPage and
// AllEquipmentPage import UI.Views; AlarmDetailsPage.QueryProperties and DiscoveryPage import Extensions;
// ChangePasswordSettings imports Behaviors) but uses none of their views, behaviors or extensions.
// A namespace exists only through a type, so each holds one empty internal class.
namespace Xamarin.CommunityToolkit.Effects
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    internal static class NamespaceAnchor
    {
    }
}
