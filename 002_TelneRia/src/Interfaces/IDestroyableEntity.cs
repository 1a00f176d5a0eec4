namespace Telneria.Interfaces
{
    /// <summary>
    /// A widget that holds timers, subscriptions or connections to release when its page goes away.
    /// </summary>
    public interface IDestroyableEntity
    {
        void Destroy();
    }
}
