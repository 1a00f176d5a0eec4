namespace Telneria.Services.Ui
{
    public enum Theme
    {
        Telneria
    }

    /// <summary>Where a brand's style package is: the path of its resource dictionary in the app.</summary>
    public interface IStyleResourceKeyProvider
    {
        string ActiveStylePackageResourcePath { get; }
    }

    public class TelneriaDefaultStyleResourcesList : IStyleResourceKeyProvider
    {
        public static TelneriaDefaultStyleResourcesList Instance { get; } = new TelneriaDefaultStyleResourcesList();

        public string ActiveStylePackageResourcePath => "Styles/GeneralDevicesStyle.xaml";
    }

    /// <summary>The demo user's package: the general styles with the small-device ones.</summary>
    public class SelvivioStyleResourcesList : IStyleResourceKeyProvider
    {
        public static SelvivioStyleResourcesList Instance { get; } = new SelvivioStyleResourcesList();

        public string ActiveStylePackageResourcePath => "Styles/SmallDevicesStyle.xaml";
    }
}
