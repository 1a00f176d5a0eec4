// Stand-in for the FontAwesome icon constants (not served here). The app imports the namespace
// (SalesWidget.xaml.cs) and uses no icon, so the class holds none; an icon added here takes the
// code point of the real Font Awesome glyph of that name.
namespace FontAwesome
{
    public static class FontAwesomeIcons
    {
    }
}
