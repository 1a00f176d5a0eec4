namespace Telneria.Services.Live
{
    /// <summary>
    /// The services that keep the app's data live while it runs; App holds the current set.
    /// </summary>
    public class LiveServices
    {
    }
}
