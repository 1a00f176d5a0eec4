namespace Telneria.Interfaces
{
    /// <summary>The height of the platform's status bar, in pixels.</summary>
    public interface IStatusBar
    {
        int GetHeight();
    }

    /// <summary>Describes the phone (maker, model, system) for the back-end.</summary>
    public interface IDeviceInfo
    {
        string getUserAgent();
    }
}
