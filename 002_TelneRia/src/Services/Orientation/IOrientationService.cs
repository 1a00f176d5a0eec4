namespace Telneria.Services.Orientation
{
    /// <summary>Locks the screen in one orientation (the platform implements it).</summary>
    public interface IOrientationService
    {
        void SetLandscape();

        void SetPortrait();
    }
}
