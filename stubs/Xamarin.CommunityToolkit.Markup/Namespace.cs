// Stand-in for Xamarin.CommunityToolkit.Markup (not served here). TermsOfServicePage.xaml.cs
// imports the namespace and uses none of its extensions; a namespace exists only through a type,
// so it holds one empty internal class.
namespace Xamarin.CommunityToolkit.Markup
{
    internal static class NamespaceAnchor
    {
    }
}
