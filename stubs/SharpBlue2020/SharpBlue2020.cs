// Stand-in for SharpBlue2020 (not served here). The app only imports the namespace
// (ViewModels/EquipmentCloudViewModel.cs) and uses none of its members; a namespace exists only
// through a type, so it holds this one empty class.
namespace SharpBlue2020
{
    internal static class NamespaceAnchor
    {
    }
}
