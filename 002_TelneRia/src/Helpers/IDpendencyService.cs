namespace Telneria.Helpers
{
    /// <summary>Platform folders: where the app may write files the user can reach.</summary>
    public interface IDpendencyService
    {
        string GetExternalStorage();
    }
}
